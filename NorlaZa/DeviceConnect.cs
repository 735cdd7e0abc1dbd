/*
 * Holds the settings sent to connect to a device and the replies returned for connect and
 * disconnect calls. Every member is a public get/set property over a private field, with no
 * checks. Constructors fill defaults: empty strings, -1 for integer settings, null for ssl, and
 * "unknown" for the device make and model. Another constructor copies a request member by member.
 */
namespace NorlaZa
{
    /// <summary>
    /// FromDictionaryToObject can fill only its Int32 and string properties. The class has no
    /// Dictionary-typed property, so keys that match nothing are discarded when a request is filled
    /// that way.
    /// </summary>
    public class DeviceConnectRequest
    {
        // instance variables
        private string _config_file;
        private string _connection_type;
        private string _comm_port;
        private string _auto_detect;
        /// <summary>
        /// The default constructor sets this and the other int settings to -1, so 0 is not used to
        /// mean unset.
        /// </summary>
        private int _baud_rate;
        private int _data_bits;
        private string _parity;
        private int _stop_bits;
        private string _flow_control;
        private string _ProductID;
        private string _VendorID;
        private string _ip;
        private int _ip_port;
        /// <summary>
        /// Nullable, so null can be kept apart from true and false; null is its default.
        /// </summary>
        private bool? _ssl;
        /// <summary>
        /// The default constructor does not set this field or _DLL_class, so both stay null while
        /// the other strings start empty. Because FromObjectToDictionary skips nulls, a new request
        /// gives no mac_address or DLLclass key.
        /// </summary>
        private string _mac_address;
        private string _profile;
        private string _DLL_class;
        private string _VPN_ID;
        private string _VPN_username;
        private string _VPN_password;

        public string configfile
        {
            get { return _config_file; }
            set { _config_file = value; }
        }

        public string connectiontype
        {
            get { return _connection_type; }
            set { _connection_type = value; }
        }

        public string commport
        {
            get { return _comm_port; }
            set { _comm_port = value; }
        }

        public string autodetect
        {
            get { return _auto_detect; }
            set { _auto_detect = value; }
        }

        public int baudrate
        {
            get { return _baud_rate; }
            set { _baud_rate = value; }
        }

        public int databits
        {
            get { return _data_bits; }
            set { _data_bits = value; }
        }

        public string parity
        {
            get { return _parity; }
            set { _parity = value; }
        }

        public int stopbits
        {
            get { return _stop_bits; }
            set { _stop_bits = value; }
        }

        public string flowcontrol
        {
            get { return _flow_control; }
            set { _flow_control = value; }
        }

        public string productid
        {
            get { return _ProductID; }
            set { _ProductID = value; }
        }

        public string vendorid
        {
            get { return _VendorID; }
            set { _VendorID = value; }
        }

        public string ip
        {
            get { return _ip; }
            set { _ip = value; }
        }

        /// <summary>
        /// The property name "port" differs from its field _ip_port, and only the property name is
        /// seen by the reflection helpers.
        /// </summary>
        public int port
        {
            get { return _ip_port; }
            set { _ip_port = value; }
        }

        public bool? ssl
        {
            get { return _ssl; }
            set { _ssl = value; }
        }

        public string mac_address
        {
            get { return _mac_address; }
            set { _mac_address = value; }
        }

        public string profile
        {
            get { return _profile; }
            set { _profile = value; }
        }

        public string DLLclass
        {
            get { return _DLL_class; }
            set { _DLL_class = value; }
        }

        public string vpn_id
        {
            get { return _VPN_ID; }
            set { _VPN_ID = value; }
        }

        public string vpn_username
        {
            get { return _VPN_username; }
            set { _VPN_username = value; }
        }

        public string vpn_password
        {
            get { return _VPN_password; }
            set { _VPN_password = value; }
        }

        /// <summary>
        /// After this constructor runs, FromObjectToDictionary sees every string as "" and every
        /// int as "-1", and leaves out ssl because it is null.
        /// </summary>
        public DeviceConnectRequest()
        {
            // Initialize instance variables
            configfile = "";
            commport = "";
            connectiontype = "";
            autodetect = "";
            baudrate = -1;
            databits = -1;
            parity = "";
            stopbits = -1;
            flowcontrol = "";
            productid = "";
            vendorid = "";
            ip = "";
            port = -1;
            ssl = null;
            profile = "";
            vpn_id = "";
            vpn_username = "";
            vpn_password = "";
        }

        /// <summary>
        /// Copies every property, including DLLclass and mac_address that the default constructor
        /// skips. Strings and bool? cannot be changed in place, so later changes to the copy do not
        /// affect the source. A null source throws NullReferenceException at the first read.
        /// </summary>
        public DeviceConnectRequest(DeviceConnectRequest source)
        {
            // Set fields
            configfile = source.configfile;
            commport = source.commport;
            connectiontype = source.connectiontype;
            DLLclass = source.DLLclass;
            autodetect = source.autodetect;
            baudrate = source.baudrate;
            databits = source.databits;
            parity = source.parity;
            stopbits = source.stopbits;
            flowcontrol = source.flowcontrol;
            productid = source.productid;
            vendorid = source.vendorid;
            ip = source.ip;
            port = source.port;
            ssl = source.ssl;
            mac_address = source.mac_address;
            profile = source.profile;
            vpn_id = source.vpn_id;
            vpn_username = source.vpn_username;
            vpn_password = source.vpn_password;
        } // End constructor
    } // End class

    /// <summary>
    /// Carries the outcome of a connect call. The status strings start empty while make and model
    /// start as "unknown", so a reply that is never filled in still names a device as unknown.
    /// </summary>
    public class DeviceConnectReply
    {
        // instance variables
        private string _response;
        private string _responsecode;
        private string _description;
        private string _deviceMake;
        private string _deviceModel;

        public string response
        {
            get { return _response; }
            set { _response = value; }
        }

        public string responsecode
        {
            get { return _responsecode; }
            set { _responsecode = value; }
        }

        public string description
        {
            get { return _description; }
            set { _description = value; }
        }

        public string deviceMake
        {
            get { return _deviceMake; }
            set { _deviceMake = value; }
        }

        public string deviceModel
        {
            get { return _deviceModel; }
            set { _deviceModel = value; }
        }

        public DeviceConnectReply()
        {
            response = "";
            responsecode = "";
            description = "";
            deviceMake = "unknown";
            deviceModel = "unknown";
        } // End constructor
    } // End class

    /// <summary>
    /// Holds the same three status strings as DeviceConnectReply without the device fields. All of
    /// them start empty, so converting an unfilled reply gives three empty values and no nulls.
    /// </summary>
    public class DeviceDisconnectReply
    {
        // instance variables
        private string _response;
        private string _responsecode;
        private string _description;

        public string response
        {
            get { return _response; }
            set { _response = value; }
        }

        public string responsecode
        {
            get { return _responsecode; }
            set { _responsecode = value; }
        }

        public string description
        {
            get { return _description; }
            set { _description = value; }
        }

        public DeviceDisconnectReply()
        {
            response = "";
            responsecode = "";
            description = "";
        } // End constructor
    } // End class
}
