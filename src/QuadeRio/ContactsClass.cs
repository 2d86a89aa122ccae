/*
 * Holds one contact record as twelve string properties covering name, company, job title, home and
 * business addresses, phone and fax numbers, email, web page and SNo. Each property passes
 * straight through to its private field with no parsing, trimming or validation, so any string,
 * empty or null, is stored and returned as given.
 */
namespace QuadeRio
{
    public class ContactsClass
    {
        private string _BusinessAddress;
        private string _BusinessFaxNo;
        private string _BusinessPhoneNo;
        private string _Company;
        private string _Email;
        private string _FullName;
        private string _HomeAddress;
        private string _HomePhoneNo;
        private string _JobTitle;
        private string _MobilePhoneNo;
        private string _SNo;
        private string _WebPageAddress;

        /// <summary>
        /// Sets nothing, so every property reads null until it is assigned.
        /// </summary>
        public ContactsClass()
        {

        }

        public string BusinessAddress
        {
            get { return _BusinessAddress; }
            set{ _BusinessAddress = value; }
        }

        public string BusinessFaxNo
        {
            get { return _BusinessFaxNo; }
            set { _BusinessFaxNo = value; }
        }

        /// <summary>
        /// Phone and fax numbers stay strings, so leading zeros and symbols such as plus signs are
        /// kept rather than lost to numeric conversion.
        /// </summary>
        public string BusinessPhoneNo
        {
            get { return _BusinessPhoneNo; }
            set { _BusinessPhoneNo = value; }
        }


        public string Company
        {
            get { return _Company; }
            set { _Company = value; }
        }

        /// <summary>
        /// Email is kept as free text; nothing here checks its format.
        /// </summary>
        public string Email
        {
            get { return _Email; }
            set { _Email = value; }
        }

        public string FullName
        {
            get { return _FullName; }
            set { _FullName = value; }
        }

        public string HomeAddress
        {
            get { return _HomeAddress; }
            set { _HomeAddress = value; }
        }

        public string HomePhoneNo
        {
            get { return _HomePhoneNo; }
            set { _HomePhoneNo = value; }
        }


        public string JobTitle
        {
            get { return _JobTitle; }
            set { _JobTitle = value; }
        }

        public string MobilePhoneNo
        {
            get { return _MobilePhoneNo; }
            set { _MobilePhoneNo = value; }
        }

        public string SNo
        {
            get { return _SNo; }
            set { _SNo = value; }
        }

        public string WebPageAddress
        {
            get { return _WebPageAddress; }
            set { _WebPageAddress = value; }
        }


    }
}
