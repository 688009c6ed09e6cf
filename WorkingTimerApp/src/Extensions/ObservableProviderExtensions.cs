/*
 * Shortcuts that raise a ShowScreenObservable notification carrying a (screen id, parameter) pair.
 * Going back sends ScreenManager.GO_BACK as the screen id.
 */
using System;
using System.Threading.Tasks;
using WorkingTimer.App.Implementations;
using WorkingTimer.SharedLogic.Providers;
using WorkingTimerApp.Core.Observables;

namespace WorkingTimer.App.Extensions
{
  public static class ObservableProviderExtensions
  {
    public static Task ShowScreen(this ObservableProvider provider, int screen, object param)
    {
      return provider.RaisNotification<ShowScreenObservable, ValueTuple<int, object>>(new ValueTuple<int, object>(screen, param));
    }

    public static Task GoToPrevScreen(this ObservableProvider provider)
    {
      // The parameter is 0.
      return provider.RaisNotification<ShowScreenObservable, ValueTuple<int, object>>(new ValueTuple<int, object>(ScreenManager.GO_BACK, 0));
    }
  }
}
