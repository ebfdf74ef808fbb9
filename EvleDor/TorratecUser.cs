using System;

namespace EvleDor
{
    /// <summary>
    /// The signed-in account: the backend's token and the profile, kept in Settings.User.
    /// </summary>
    public class TorratecUser
    {
        public string Email { get; set; }
        public string Password { get; set; }
        public string Token { get; set; }
        /// <summary>
        /// True for a registration payload that the backend has not stored yet.
        /// </summary>
        public bool IsNew { get; set; }
        public bool IsGuest { get; set; }
        public UserProfile Profile { get; set; }
    }

    public class UserProfile
    {
        public string UserId { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string DisplayName { get; set; }
        public string Location { get; set; }
        public string City { get; set; }
        public string Country { get; set; }
        public int FamilySize { get; set; }
        public Gender Gender { get; set; }
        public DateTime Birthday { get; set; }
        public string ProfilePicture { get; set; }
        public string Machine_SN { get; set; }
        public string PhoneNumber { get; set; }
        public string Product { get; set; }
    }
}
