/*
 * Pairs a source day with the list of days to copy to; ToDays is null until assigned.
 */
using System.Collections.Generic;
using ElraLor.Common.Validation;

namespace ElraLor.Model
{
    public class CopyToDaysPopupResult : ValidatableBase
    {
        public List<short> ToDays { get; set; }
        public short FromDay { get; set; }
    }
}
