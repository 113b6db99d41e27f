/*
 * What a picker lists; Country is zero and therefore the default value.
 */
namespace ElraLor.Common.Constants
{
    public enum PickerType
        {
            Country, Timezone, Schedules
        }
}
