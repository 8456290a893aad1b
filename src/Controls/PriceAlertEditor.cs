using Weldefen.Core;
using Weldefen.Core.Api;
using Weldefen.Shell;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using System;
using System.Threading.Tasks;
using VK = global::Windows.System.VirtualKey;

namespace Weldefen.Controls;

/// <summary>
/// Where a company is allowed to sit before it is reported, and how far the whole
/// portfolio may move in a day. They belong together because they answer one
/// question, "what would make you want to know?" Leaving the whole thing empty
/// is how someone opts out entirely.
/// </summary>
public sealed class PriceAlertEditor : UserControl
{
    /// <summary>
    /// The index into this list matches the move combo's items, and 0 means no daily move alert.
    /// </summary>
    private static readonly double[] Moves = [0, 3, 5, 10];

    private readonly AppServices _services;
    private readonly string _companyId;
    private readonly TextBox _above;
    private readonly TextBox _below;
    private readonly ComboBox _move;
    private readonly Button _save;
    private readonly Button _remove;
    private readonly TextBlock _note;
    /// <summary>True while Write's mutations are in flight, so editing a price can't re-enable Save.</summary>
    private bool _writing;

    public event Action? Done;

    /// <summary>
    /// Opens on what is saved for the company and the portfolio, so saving unchanged fields
    /// changes nothing; the last price is the hint for where the limits sit.
    /// </summary>
    public PriceAlertEditor(string companyId, string label, double? lastPrice)
    {
        _services = AppServices.Shared!;
        _companyId = companyId;
        var user = _services.Session.User;
        var saved = user?.CompanyAlertPreferences?.FirstOrDefault(p => p.CompanyId == companyId);
        var hint = lastPrice is { } last ? "Last " + Formatters.PlainPrice(last) : "None";
        // Written in invariant culture, the form Parse reads back.
        string Field(double? value) => value?.ToString(System.Globalization.CultureInfo.InvariantCulture) ?? "";
        _above = new TextBox { Header = "Alert above", PlaceholderText = hint, Text = Field(saved?.PriceAbove) };
        _below = new TextBox { Header = "Alert below", PlaceholderText = hint, Text = Field(saved?.PriceBelow) };
        _move = new ComboBox { Header = "When my portfolio moves in a day", HorizontalAlignment = HorizontalAlignment.Stretch };
        foreach (var move in Moves) _move.Items.Add(move == 0 ? "Don't alert" : $"{move}% or more");
        _move.SelectedIndex = Math.Max(0, Array.IndexOf(Moves, user?.PortfolioAlertConfig?.DailyMovePct ?? 0));
        _save = Ui.Button("Save", SaveClicked, accent: true);
        _remove = Ui.Button("Remove", RemoveClicked);
        _note = Ui.Caption("Leave a price empty for no limit.");

        _above.TextChanged += AboveChanged;
        _below.TextChanged += BelowChanged;
        _above.KeyDown += InputKeyDown;
        _below.KeyDown += InputKeyDown;
        Loaded += EditorLoaded;

        Width = 320;
        Content = Ui.V(12,
            Ui.Strong(label, 16),
            Ui.Row("*,*", 8, _above, _below),
            _move,
            _note,
            Ui.Row("*,Auto,Auto", 8, null, _remove, _save));
        Validate();
    }

    /// <summary>
    /// True when the text is a positive price, and blank and "none" both mean
    /// no limit. Accepts the "A$"/"$" prefix a copied quote carries.
    /// </summary>
    private static (bool Valid, double? Value) Parse(string text)
    {
        // Both prefixes are stripped, so "A$46" and "$46" parse the same. Any "$" elsewhere in the
        // text is removed as well.
        var trimmed = text.Replace("A$", "").Replace("$", "").Trim();
        if (trimmed.Length == 0 || trimmed.Equals("none", StringComparison.OrdinalIgnoreCase))
        {
            return (true, null);
        }
        // Invariant culture means the decimal point is always ".", so "46,50" does not parse. Zero
        // and negative prices are rejected.
        return double.TryParse(trimmed, System.Globalization.NumberStyles.Float,
                System.Globalization.CultureInfo.InvariantCulture, out var value) && value > 0
            ? (true, value) : (false, null);
    }

    private void Validate()
    {
        var above = Parse(_above.Text);
        var below = Parse(_below.Text);
        // Both set must be ordered, or the watcher would alert on every tick.
        _save.IsEnabled = !_writing && above.Valid && below.Valid
            && (above.Value is not { } a || below.Value is not { } b || b < a);
    }

    private Task Save()
    {
        var above = Parse(_above.Text);
        var below = Parse(_below.Text);
        if (!above.Valid || !below.Valid)
        {
            _note.Text = @"Enter a price such as 46.00, or leave it empty.";
            _note.Foreground = Ui.Down;
            return Task.CompletedTask;
        }
        // With nothing selected the index is -1, which is clamped to 0 and means no daily move.
        return Write(above.Value, below.Value, Moves[Math.Max(0, _move.SelectedIndex)]);
    }

    private async Task Write(double? above, double? below, double? move)
    {
        // Both buttons stay disabled while the writes are in flight, so a second click cannot send
        // overlapping mutations.
        _writing = true;
        _save.IsEnabled = _remove.IsEnabled = false;
        try
        {
            await _services.GraphQL.Mutate<SetCompanyAlertPreferenceData>(new
            {
                input = new { companyId = _companyId, priceAbove = above, priceBelow = below },
            });
            // Remove passes a null move, so it clears only the company limits and never touches
            // the portfolio alert. The second mutation is skipped when the value is unchanged,
            // with an unset config counted as 0.
            if (move is { } dailyMovePct
                && dailyMovePct != (_services.Session.User?.PortfolioAlertConfig.DailyMovePct ?? 0))
            {
                // No daily move is sent as null, which turns the portfolio alert off.
                await _services.GraphQL.Mutate<SetPortfolioAlertConfigData>(new
                {
                    input = new { dailyMovePct = dailyMovePct == 0 ? (double?)null : dailyMovePct },
                });
            }
            // The user and badges are refreshed before Done fires, so whatever closes the editor
            // sees the saved state.
            await _services.Session.RefreshUser();
            await _services.RefreshBadges(false);
            Done?.Invoke();
        }
        catch (Exception error)
        {
            _note.Text = $"Couldn't save the alert. {ErrorText.UserMessage(error)}";
            _note.Foreground = Ui.Down;
            // Save is re-enabled through validation, not set to true, so an unordered pair stays
            // blocked after an error.
            _writing = false;
            Validate();
            _remove.IsEnabled = true;
        }
    }

    private void SaveClicked()
    {
        _ = Save();
    }

    private void RemoveClicked()
    {
        _ = Write(null, null, null);
    }

    private void AboveChanged(object sender, TextChangedEventArgs e)
    {
        Validate();
    }

    private void BelowChanged(object sender, TextChangedEventArgs e)
    {
        Validate();
    }

    private void InputKeyDown(object sender, KeyRoutedEventArgs e)
    {
        if (e.Key == VK.Enter && _save.IsEnabled)
        {
            e.Handled = true;
            _ = Save();
        }
    }

    private void EditorLoaded(object sender, RoutedEventArgs e)
    {
        _above.Focus(FocusState.Programmatic);
    }
}
