/*
 * Holds one text entry: an integer ID with its TW, CN and EN strings, all set through the
 * constructor.
 */
namespace RENNOTIA
{
    public class TTextConst
    {
        public int ID;
        public string TW;
        public string CN;
        public string EN;

        public TTextConst(int id, string tw, string cn, string en)
        {
            ID = id;
            TW = tw;
            CN = cn;
            EN = en;
        }
    }
}
