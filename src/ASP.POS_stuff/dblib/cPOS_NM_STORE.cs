namespace dblib
{
    // A store's number and name, handed to mainlib.mainfunc to look one up from the other.
    public class cPOS_NM_STORE
    {
        public string MsgId;
        public string NO_STORE;
        public string NM_STORE;
        public string KEY_TEXT;
    }
}
