/*
 * Defines the string identifiers for field data types as compile-time constants in the nested
 * DataType class. There is no logic here.
 */
namespace BrariTia.Manage
{
    public class ShowFieldManage
    {
        /// <summary>
        /// Because these are const, their values are copied into every assembly that uses them at
        /// compile time, so changing a value means rebuilding those callers.
        /// </summary>
        public static class DataType
        {
            /// <summary>
            /// Apart from Int, Long and Int_money, each constant's value equals its own name, which
            /// gives a pattern for new entries.
            /// </summary>
            public const string text = "text";

            public const string text_multiple = "text_multiple";

            public const string text_mobilephone = "text_mobilephone";

            public const string text_mobilephone_multiple = "text_mobilephone_multiple";

            public const string text_email = "text_email";

            public const string text_qq = "text_qq";

            public const string text_url = "text_url";

            public const string text_phone = "text_phone";

            public const string text_idnumber = "text_idnumber";

            public const string text_chang = "text_chang";

            public const string mapaddress_yesenter = "mapaddress_yesenter";

            public const string mapaddress_noenter = "mapaddress_noenter";

            public const string checkbox = "checkbox";

            public const string textarea = "textarea";

            public const string textarea_edit = "textarea_edit";

            public const string textarea_edit_new = "textarea_edit_new";

            public const string list = "list";

            public const string list_multistage = "list_multistage";

            public const string radiobutton = "radiobutton";

            /// <summary>
            /// Named Int because int is a C# keyword, while the value stays lowercase "int".
            /// </summary>
            public const string Int = "int";

            public const string date = "date";

            public const string datetime = "datetime";

            public const string files = "files";

            public const string userlist = "userlist";

            public const string upload = "upload";

            public const string productselect_single = "productselect_single";

            public const string productselect_batch = "productselect_batch";

            public const string birthday = "birthday";

            public const string sex = "sex";

            public const string grouplist = "grouplist";

            public const string rolelist = "rolelist";

            public const string intervaltime = "intervaltime";

            public const string customersselect_single = "customersselect_single";

            public const string customersselect_batch = "customersselect_batch";

            public const string projectsteptemp = "projectsteptemp";

            public const string yes_no = "yes_no";

            /// <summary>
            /// Long likewise avoids the long keyword, and its value is "long".
            /// </summary>
            public const string Long = "long";

            public const string orderno = "orderno";

            /// <summary>
            /// Int_money follows the same capitalisation, while its value is "int_money".
            /// </summary>
            public const string Int_money = "int_money";

            public const string address_select = "address_select";
        }
    }
}
