/*
 * Shows or hides the follow-up page's request-action frame according to isRequestActionExpanded,
 * with a down arrow when shown and a right arrow when hidden.
 */
using Xamarin.Forms;

namespace TodoREST
{
    public partial class FollowupItemPage : ContentPage
    {
        /// <summary>
        /// Only reads the flag, so callers must set isRequestActionExpanded first.
        /// </summary>
        void ShowHideRequestAction()
        {
            if (isRequestActionExpanded)
            {
                frameRequestAction.IsVisible = true;
                imageRequestAction.Source = ImageSource.FromFile("arrow_down.png");
            }
            else
            {
                frameRequestAction.IsVisible = false;
                imageRequestAction.Source = ImageSource.FromFile("arrow_right.png");
            }
        }

    }
}
