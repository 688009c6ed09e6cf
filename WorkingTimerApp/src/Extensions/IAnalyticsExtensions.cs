/*
 * Records a content view as a "select_content" analytics event with the given type and content,
 * and swallows any exception so tracking cannot break the caller.
 */
using LorneVex.Core.Mobile.Interfaces;
using WorkingTimer.SharedObjects.Auth;

namespace WorkingTimer.App.Extensions
{
  public static class IAnalyticsExtensions
  {
    public static void TrackViewContent(this IAnalytics analytics, Identity identity, string content, string type = "screen")
    {
      try
      {
        analytics.TrackEvent("select_content", type, content, 0);
      }
      catch
      {
      }
    }
  }
}
