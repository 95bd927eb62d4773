using AppodealAds.Unity.Api;

namespace AppodealAds.Unity.Common
{
    /// <summary>
    /// Interface for listening banner ad events
    /// Shown <link cref="Common.Appodeal.onBannerShown"/>,
    /// loaded <link cref="Common.Appodeal.onBannerLoaded"/>,
    /// failed to load <link cref="Common.Appodeal.onBannerFailedToLoad"/> and
    /// clicked <link cref="Common.Appodeal.onBannerClicked"/> events.  
    /// </summary>
    public interface IBannerAdListener
    {
        /// <summary>
        /// Raised when an ad is loaded and ready to be displayed.
        /// </summary> 
        void onBannerLoaded(bool isPrecache);

        /// <summary>
        /// Raised when an ad fails to load.
        /// </summary> 
        void onBannerFailedToLoad();

        /// <summary>
        /// Raised when an ad is shown
        /// </summary> 
        void onBannerShown();

        /// <summary>
        /// Raised when an ad is clicked
        /// </summary> 
        void onBannerClicked();
    }
}
