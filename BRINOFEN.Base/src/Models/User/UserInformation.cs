/*
 * A user's profile: name, membership and registration numbers, area of practice, an optional
 * registration date, location, email, a numeric user id and two year fields kept as strings.
 */
using System;

namespace BRINOFEN.Base.Models.User
{
    public class UserInformation
    {
        public string Name { get; set; }
        public string VALMEMEXMembershipNumber { get; set; }
        public string GPhCRegistrationNumber { get; set; }
        public string AreaOfPractice { get; set; }
        public DateTime? DateOfRegistration { get; set; }
        public string Location { get; set; }
        public string Email { get; set; }
        public int VALMEMEXUserId { get; set; }
        public string CPDYear { get; set; }
        public string ActiveCPDYear { get; set; }
    }
}
