using System.Text.RegularExpressions;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using Solvelia.Components.Theme;

namespace Solvelia.Components.Shared;

/// <summary>
/// A text input that highlights {{variable}} tokens with monospace styling.
/// Uses a transparent input overlaid on a div element for highlighting.
/// </summary>
public partial class TokenizedInput : SolveliaBaseComponent
{
    [Parameter]
    public string? Value { get; set; }

    [Parameter]
    public EventCallback<string?> ValueChanged { get; set; }

    [Parameter]
    public EventCallback<TokenSegment> TokenClicked { get; set; }

    /// <summary>
    /// Optional callback to look up variable info for tooltip display.
    /// Should return (key, value, group, isSecret, isDynamic, isFound).
    /// </summary>
    [Parameter]
    public Func<string, VariableDisplayInfo>? VariableInfoProvider { get; set; }

    /// <summary>
    /// Placeholder text when empty.
    /// </summary>
    [Parameter]
    public string Placeholder { get; set; } = "";

    /// <summary>
    /// Group 1 is the name inside the braces, with an optional leading '$' and an optional ':'
    /// suffix with no whitespace or braces. For example, "{{$guid}}" yields "$guid" and "{{env:api_key}}"
    /// yields "env:api_key".
    /// </summary>
    private static readonly Regex VarPattern = new(@"\{\{(\$?\w+(?::[^\s{}]+)?)\}\}", RegexOptions.Compiled);

    private ElementReference _inputRef;
    private ElementReference _overlayRef;
    private List<TokenSegment> _segments = new();
    private bool _isFocused;

    /// <summary>
    /// A piece of the input text, either plain text or a variable token.
    /// </summary>
    public record TokenSegment(string Text, TokenSegmentType Type, string? VariableName);

    public enum TokenSegmentType
    {
        Text = 0,
        Variable = 1
    }

    /// <summary>
    /// Info about a variable for tooltip display.
    /// </summary>
    public record VariableDisplayInfo(
        string Key,
        string? Value,
        string? Group = null,
        bool IsSecret = false,
        bool IsDynamic = false,
        bool IsFound = false);

    protected override void OnParametersSet()
    {
        base.OnParametersSet();
        _segments = Tokenize(Value);
    }

    private async Task HandleInput(ChangeEventArgs e)
    {
        var newValue = e.Value?.ToString() ?? "";
        // Re-tokenize right away so the overlay follows the typed text. When the parent echoes
        // Value back, OnParametersSet tokenizes it again.
        _segments = Tokenize(newValue);
        await ValueChanged.InvokeAsync(newValue);
    }

    private void HandleFocus(FocusEventArgs e)
    {
        _isFocused = true;
    }

    private void HandleBlur(FocusEventArgs e)
    {
        _isFocused = false;
    }

    /// <summary>
    /// Reached only when VariableInfoProvider is null. With a provider, a token opens its info menu
    /// instead.
    /// </summary>
    private async Task HandleTokenClick(TokenSegment segment)
    {
        if (TokenClicked.HasDelegate)
        {
            await TokenClicked.InvokeAsync(segment);
        }
    }

    /// <summary>
    /// Focus the input element.
    /// </summary>
    public async Task FocusAsync()
    {
        // _inputRef is assigned only after the first render, so call this after the component has
        // rendered.
        await _inputRef.FocusAsync();
    }

    private static List<TokenSegment> Tokenize(string? text)
    {
        if (string.IsNullOrEmpty(text))
        {
            return new List<TokenSegment>();
        }

        var segments = new List<TokenSegment>();
        var lastIndex = 0;

        foreach (Match match in VarPattern.Matches(text))
        {
            // Add text before this match
            if (match.Index > lastIndex)
            {
                segments.Add(new TokenSegment(
                    text.Substring(lastIndex, match.Index - lastIndex),
                    TokenSegmentType.Text,
                    null));
            }

            // Add the variable match
            segments.Add(new TokenSegment(
                match.Value,
                TokenSegmentType.Variable,
                match.Groups[1].Value)); // Inner variable name without braces

            // The segments, joined in order, rebuild the input text exactly, so the overlay lines
            // up character for character with the transparent input on top of it.
            lastIndex = match.Index + match.Length;
        }

        // Add remaining text after last match
        if (lastIndex < text.Length)
        {
            segments.Add(new TokenSegment(
                text.Substring(lastIndex),
                TokenSegmentType.Text,
                null));
        }

        return segments;
    }
}
