/*
 * Holds three strings, Att, Serial and Subject, as a plain data record, each property reading and
 * writing its own backing field directly with no checks; all three start null until set.
 */
namespace QuadeRio
{
    public class InBoxClass
    {
        public InBoxClass() { }
        private string m_Att;
        private string m_Serial;
        private string m_Subject;
        public string Att
        {
            get { return m_Att; }
            set { m_Att = value; }
        }
        public string Serial
        {
            get { return m_Serial; }
            set { m_Serial = value; }
        }
        public string Subject
        {
            get { return m_Subject; }
            set { m_Subject = value; }
        }
    }
}
