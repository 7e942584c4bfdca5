/*
 * Plain data holder for a user's login details, name, email, company, version, and flags for login
 * state, existence and FTP admin role; it has no logic or change notification.
 */
using System;

namespace AldaNia.Model
{
    public class User
    {
        public string UserName { get; set; }

        public string PassWord { get; set; }

        public string UserType { get; set; }

        public bool Login { get; set; }

        public string UserCode { get; set; }

        public string FirstName { get; set; }

        public string LastName { get; set; }

        public string UserId { get; set; }

        public string Emailid { get; set; }

        public string Version { get; set; }

        public bool isUserFTPAdmin { get; set; }

        public bool isUserExists { get; set; }

        public string Company { get; set; }

    }
}
