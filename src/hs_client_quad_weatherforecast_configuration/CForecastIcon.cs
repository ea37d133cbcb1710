/*
 * Plain container with an internal integer ID and Icon and Description strings, all set by other
 * code; the empty constructor leaves them at 0 and null.
 */
using System.Windows;
using System.Windows.Controls;
using hs_client_framework;

namespace hs_client_quad_weatherforecast
{
    class CForecastIcon
    {
        #region Attributes #############################################################################

        internal int ID;
        internal string Icon;
        internal string Description;
        #endregion
        #region Constructor ############################################################################
        public CForecastIcon()
        {
        }
        #endregion
    }
}
