using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using MudBlazor;
using Solvelia.Components.Shared;

namespace Solvelia.Components.Settings.Controls;

/// <summary>
/// A setting item that displays an action button (e.g., "Open", "Add", "Download")
/// with optional icon. Wraps BaseSettingItem and provides button-based actions.
///
/// Use this instead of BooleanSettingItem when the action requires:
/// - Triggering a side effect (open file, launch app)
/// - Performing an operation (download, refresh)
/// - Opening a modal or workflow
///
/// For boolean toggles (checkbox/switch), use BooleanSettingItem instead.
/// </summary>
public class ActionSettingItem : ComponentBase
{
    [Parameter]
    public string Text { get; set; } = "";

    [Parameter]
    public string? Label { get; set; }

    [Parameter]
    public int Spacing { get; set; } = 3;

    /// <summary>
    /// Optional tool chip metadata for the setting item.
    /// </summary>
    [Parameter]
    public BaseSettingItem.ToolChipData? ToolChip { get; set; }

    /// <summary>
    /// Custom content for the right side of the setting item.
    /// If not provided, a button with ButtonText will be rendered.
    /// </summary>
    [Parameter]
    public RenderFragment? ChildContent { get; set; }

    /// <summary>
    /// Text displayed on the action button.
    /// </summary>
    [Parameter]
    public string ButtonText { get; set; } = "";

    /// <summary>
    /// Optional icon displayed before the button text.
    /// </summary>
    [Parameter]
    public string? ButtonIcon { get; set; }

    /// <summary>
    /// Color of the action button.
    /// </summary>
    [Parameter]
    public Color ButtonColor { get; set; } = Color.Primary;

    /// <summary>
    /// Optional color for the button icon. Uses primary content color if not specified.
    /// </summary>
    [Parameter]
    public Color ButtonIconColor { get; set; } = Color.Primary;

    /// <summary>
    /// Button variant (Text, Outlined, Filled).
    /// </summary>
    [Parameter]
    public Variant ButtonVariant { get; set; } = Variant.Outlined;

    /// <summary>
    /// Event callback fired when the action button is clicked.
    /// </summary>
    [Parameter]
    public EventCallback OnButtonClick { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // ToolChip is forwarded here but not by BooleanSettingItem, so only action rows can show
        // the badge.
        builder.OpenComponent<BaseSettingItem>(0);
        builder.AddComponentParameter(1, "Text", Text);
        builder.AddComponentParameter(2, "Label", Label);
        builder.AddComponentParameter(3, "ToolChip", ToolChip);
        builder.AddComponentParameter(4, "Spacing", Spacing);
        builder.AddComponentParameter(5, "ChildContent", (RenderFragment)(content =>
        {
            // A supplied ChildContent replaces the default button entirely, so ButtonText,
            // ButtonIcon, the button colors, variant and OnButtonClick are then ignored.
            if (ChildContent != null)
            {
                content.AddContent(6, ChildContent);
                return;
            }

            content.OpenComponent<SolveliaButton>(7);
            content.AddComponentParameter(8, "Variant", ButtonVariant);
            content.AddComponentParameter(9, "Color", ButtonColor);
            // Wrapping with this component as receiver makes the click re-render this item after
            // the handler runs; an unset callback yields a button that does nothing.
            content.AddComponentParameter(10, "OnClick", EventCallback.Factory.Create(this, OnButtonClick));
            content.AddComponentParameter(11, "ChildContent", (RenderFragment)(button =>
            {
                // The icon is skipped for null, empty or whitespace values, leaving only the text
                // without the mr-2 gap.
                if (!string.IsNullOrWhiteSpace(ButtonIcon))
                {
                    button.OpenComponent<SolveliaIcon>(12);
                    button.AddComponentParameter(13, "Icon", ButtonIcon);
                    button.AddComponentParameter(14, "Color", ButtonIconColor);
                    button.AddComponentParameter(15, "Class", "mr-2");
                    button.CloseComponent();
                }

                button.AddContent(16, ButtonText);
            }));
            content.CloseComponent();
        }));
        builder.CloseComponent();
    }
}
