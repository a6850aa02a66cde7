/*
 * Holds a user account's names, email, password, roles, locale, activation details, notes, uid,
 * timestamps and revision under snake_case property names; ToString returns its ToJson output.
 */
using System.Collections.Generic;

namespace DorriRio.Leap.Models
{
    public class UserAccount
    {
        public string first_name { get; set; }

        public string surname { get; set; }

        public string email { get; set; }

        public string password { get; set; }

        public List<string> roles { get; set; }

        public string default_locale { get; set; }

        public ActivationDetails activation_details { get; set; }

        public string notes { get; set; }
        public string uid { get; set; }

        /// <summary>
        /// Both timestamps are plain strings, so no date parsing or validation happens here.
        /// </summary>
        public string creation_timestamp
        {
            get; set;
        }

        public string update_timestamp { get; set; }

        public string revision { get; set; }

        public override string ToString()
        {
            return this.ToJson();
        }
    }
}
