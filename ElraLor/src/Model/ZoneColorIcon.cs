/*
 * Icon and color pair for a zone. Both start as the first entries of the constants' icon and color
 * lists.
 */
using ElraLor.Common.Constants;

namespace ElraLor.Model
{
    public class ZoneColorIcon
    {
        private string _Icon = Common.Constants.Constants.ZoneIconList[0];
        private string _Color = Common.Constants.Constants.ZoneIconColorList[0];

        public string Icon { get { return _Icon; } set { _Icon = value; } }

        public string Color { get { return _Color; } set { _Color = value; } }
    }
}
