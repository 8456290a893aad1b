using Weldefen.Controls;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;

namespace Weldefen.Pages;

/// <summary>
/// A refresh button for a data page that makes "is this the latest data?" answerable.
/// </summary>
public sealed class PageRefresher
{
    /// <summary>Past this, the data is worth a second look without being nagging.</summary>
    public static readonly TimeSpan StaleAfter = TimeSpan.FromMinutes(10);

    private readonly Func<Task> _run;

    public PageRefresher(Func<Task> run)
    {
        _run = run;
        // The click discards the task. Run lets failures from the work escape, so they are not
        // observed here.
        _button = Ui.Button("Refresh", () => _ = Run(), false, "\uE72C");
        ToolTipService.SetToolTip(_button, "Refresh (F5 or Ctrl+R)");
        _host.Content = _button;
    }

    /// <summary>Place this where the refresh button belongs.</summary>
    public FrameworkElement Element => _host;

    /// <summary>Non-null once the first load finished. Until then, do not claim a freshness.</summary>
    public DateTimeOffset? LoadedAt { get; private set; }

    /// <summary>True once the data is older than <see cref="StaleAfter"/>.</summary>
    public bool IsStale => LoadedAt is { } t && DateTimeOffset.Now - t > StaleAfter;

    /// <summary>The "Updated ..." text, or null before the first load.</summary>
    public string? UpdatedText => LoadedAt is { } t ? "Updated " + Core.Formatters.Clock(t) : null;

    public void MarkLoaded() => LoadedAt = DateTimeOffset.Now;

    /// <summary>Runs with a busy state, so a second fetch cannot start on top of the first.</summary>
    public async Task Run()
    {
        // A click or shortcut during a refresh is ignored, not queued.
        if (_busy)
        {
            return;
        }

        _busy = true;
        var ring = new ProgressRing
        {
            IsActive = true,
            Width = 20,
            Height = 20,
            Margin = new Thickness(8, 0, 8, 0),
        };
        AutomationProperties.SetName(ring, "Refreshing");
        // The spinner takes the button's place, so it cannot be clicked while busy.
        _host.Content = ring;
        try
        {
            await _run();
        }
        finally
        {
            _busy = false;
            _host.Content = _button;
        }
    }

    private bool _busy;
    private readonly ContentControl _host = new() { VerticalAlignment = VerticalAlignment.Center };
    private readonly Button _button;
}
