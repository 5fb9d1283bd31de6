/*
 * Holds one location record: a field name, an address, province, city and city code, and a decimal
 * longitude and latitude. The only constructor fills every value through the public properties.
 * Each property just reads or writes its backing field, with no checks for null, empty text or
 * coordinate range.
 */
using System.Windows;

namespace BrariTia.Entity.CusImport
{
    public class LocationSmallInfo
    {
        /// <summary>
        /// These defaults of zero and empty string never survive construction, since the
        /// constructor overwrites every field.
        /// </summary>
        private decimal _longitude = 0m;
        private decimal _latitude = 0m;
        private string _fieldname = string.Empty;
        private string _provincename = string.Empty;
        private string _cityname = string.Empty;
        private string _citycode = string.Empty;
        private string _address = string.Empty;

        /// <summary>
        /// Note the argument order: longitude comes before latitude, so a caller passing latitude
        /// first gets the two silently swapped. A null string is stored as null.
        /// </summary>
        public LocationSmallInfo(string fieldname, string address, string provincename, string cityname, string citycode, decimal longitude, decimal latitude)
        {
            this.fieldname = fieldname;
            this.address = address;
            this.provincename = provincename;
            this.cityname = cityname;
            this.citycode = citycode;
            this.longitude = longitude;
            this.latitude = latitude;
        }



        public string fieldname
        {
            get
            {
                return _fieldname;
            }
            set
            {
                _fieldname = value;
            }
        }



        public string provincename
        {
            get
            {
                return _provincename;
            }
            set
            {
                _provincename = value;
            }
        }


        public string cityname
        {
            get
            {
                return _cityname;
            }
            set
            {
                _cityname = value;
            }
        }


        public string citycode
        {
            get
            {
                return _citycode;
            }
            set
            {
                _citycode = value;
            }
        }

        public string address
        {
            get
            {
                return _address;
            }
            set
            {
                _address = value;
            }
        }

        /// <summary>
        /// Any decimal is accepted; a value such as 200 is kept as is, because no longitude range
        /// is enforced.
        /// </summary>
        public decimal longitude
        {
            get
            {
                return _longitude;
            }
            set
            {
                _longitude = value;
            }
        }

        public decimal latitude
        {
            get
            {
                return _latitude;
            }
            set
            {
                _latitude = value;
            }
        }
    }
}
