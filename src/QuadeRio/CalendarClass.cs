/*
 * Carries one calendar entry's sender, serial, subject and dates as plain strings, each property
 * reading or writing its field directly.
 */
namespace QuadeRio
{
    public class CalendarClass
    {
        private string _SenderName;      
        private string _Serial;        
        private string _Subject;
        private string _StartingDate;
        private string _EndingDate;
        /// <summary>
        /// Leaves every field null until a setter assigns it.
        /// </summary>
        public CalendarClass()
        {

        }

        public string SenderName
        {
            get { return _SenderName; }
            set { _SenderName = value; }
        }

        public string Serial
        {
            get { return _Serial; }
            set { _Serial = value; }
        }

        public string Subject
        {
            get { return _Subject; }
            set { _Subject = value; }
        }

        /// <summary>
        /// Dates stay strings, so no format or start-before-end order is checked here.
        /// </summary>
        public string StartingDate
        {
            get { return _StartingDate; }
            set { _StartingDate = value; }
        }
        public string EndingDate
        {
            get { return _EndingDate; }
            set { _EndingDate = value; }
        }
    }
}
