/*
 * Holds a folder name and a parent string as plain read-write properties with no validation, so
 * both stay null until assigned.
 */
namespace QuadeRio
{
    public class FolderInfoClass
    {
        public FolderInfoClass() { }
        private string m_FolderName;
        private string m_Parent;
        public string FolderName
        {
            get { return m_FolderName; }
            set { m_FolderName = value; }
        }
        public string Parent
        {
            get { return m_Parent; }
            set { m_Parent = value; }
        }
    }
}
