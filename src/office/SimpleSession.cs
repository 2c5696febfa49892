namespace com.brivilor.office
{
    /// <summary>
    /// The one session of the add-in.
    /// </summary>
    public class SimpleSession : AbstractSession
    {
        private static SimpleSession session = new SimpleSession();

        public static AbstractSession getSession()
        {
            return session;
        }
    }
}
