using ElraLor.Common.Validation;
using System.Collections.Generic;

namespace ElraLor.Model
{
    /// <summary>
    ///     <para>Represents the result of the Logon api call</para>    
    /// </summary>
    public class LogonResult : ValidatableBase
    {
        /// <summary>
        /// Holds the signed-in user and their sites from the logon response.
        /// </summary>
        public User User { get; set; }
        public List<DirectSite> Sites { get; set; }


    }
}
