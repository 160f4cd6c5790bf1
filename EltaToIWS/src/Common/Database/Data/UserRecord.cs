using System;
using System.Runtime.Serialization;
using System.Security.Cryptography;
using System.Text;

namespace EltaTo.IWS.Common.Database.Data
{
    /// <summary>
    /// A user of an IWS server, returned by SignIn as an employee or a customer.
    /// </summary>
    [DataContract(Name = "UserRecord", Namespace = "http://www.alvotor.com/iws/2012")]
    [KnownType(typeof(EmployeeRecord))]
    [KnownType(typeof(CustomerRecord))]
    public class UserRecord
    {
        [DataMember]
        public string UserId { get; set; }

        [DataMember]
        public string Name { get; set; }

        /// <summary>
        /// Hash that proves the password without sending it: MD5 (hex) of user id, password and
        /// the token the server handed out for this sign-in.
        /// </summary>
        public static string AuthenticationHash(string userId, string password, string token)
        {
            using (MD5 md5 = MD5.Create())
            {
                byte[] hash = md5.ComputeHash(Encoding.UTF8.GetBytes((userId ?? "").Trim().ToLowerInvariant() + ":" + (password ?? "") + ":" + (token ?? "")));
                StringBuilder hex = new StringBuilder();
                foreach (byte b in hash) hex.Append(b.ToString("x2"));
                return hex.ToString();
            }
        }
    }

    [DataContract(Name = "EmployeeRecord", Namespace = "http://www.alvotor.com/iws/2012")]
    public class EmployeeRecord : UserRecord
    {
    }

    [DataContract(Name = "CustomerRecord", Namespace = "http://www.alvotor.com/iws/2012")]
    public class CustomerRecord : UserRecord
    {
    }

    /// <summary>
    /// One entry of a server's change log.
    /// </summary>
    [DataContract(Name = "ChangeLogRecord", Namespace = "http://www.alvotor.com/iws/2012")]
    public class ChangeLogRecord
    {
        [DataMember]
        public long Id { get; set; }

        [DataMember]
        public DateTime When { get; set; }

        [DataMember]
        public string UserId { get; set; }

        [DataMember]
        public string Description { get; set; }
    }
}
