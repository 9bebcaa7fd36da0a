/*
 * Shows a MudBlazor dialog that asks for one line of text. Label and Placeholder go straight to a
 * text field, and each keystroke writes back into Value through ValueChanged, which re-renders the
 * component so the OK button's Disabled flag follows the input. OK closes the dialog with the text
 * as an Ok result, and Cancel cancels it. Both act through the cascaded dialog instance.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using MudBlazor;

namespace Solvelia.Components.Shared;

public class InputDialog : ComponentBase
{
	/// <summary>
	/// Cascaded by the dialog host; without it, Submit and Cancel would dereference null.
	/// </summary>
	[CascadingParameter]
	private IMudDialogInstance MudDialog { get; set; } = null!;

	[Parameter]
	public string Label { get; set; } = "";
	[Parameter]
	public string Placeholder { get; set; } = "";
	
	private string Value { get; set; } = "";

	/// <summary>
	/// Value is passed untrimmed, so leading or trailing spaces reach the caller.
	/// </summary>
	private void Submit() => MudDialog.Close(DialogResult.Ok(Value));
	private void Cancel() => MudDialog.Cancel();

	protected override void BuildRenderTree(RenderTreeBuilder builder)
	{
		builder.OpenComponent<MudDialog>(0);
		builder.AddAttribute(1, "DialogContent", (RenderFragment)(content =>
		{
			content.OpenComponent<MudTextField<string>>(2);
			content.AddComponentParameter(3, "Label", Label);
			content.AddComponentParameter(4, "Placeholder", Placeholder);
			content.AddComponentParameter(5, "Value", Value);
			content.AddComponentParameter(6, "ValueChanged",
				EventCallback.Factory.Create<string>(this, newValue => Value = newValue));
			// Reports as it is typed, so one click on OK is enough.
			content.AddComponentParameter(6, "Immediate", true);
			content.CloseComponent();
		}));
		builder.AddAttribute(7, "DialogActions", (RenderFragment)(actions =>
		{
			actions.OpenComponent<SolveliaButton>(8);
			actions.AddComponentParameter(9, "Variant", Variant.Text);
			actions.AddComponentParameter(10, "OnClick", EventCallback.Factory.Create(this, Cancel));
			actions.AddAttribute(11, "ChildContent", (RenderFragment)(label => label.AddContent(12, "Cancel")));
			actions.CloseComponent();
			actions.AddMarkupContent(13, "\r\n        ");
			actions.OpenComponent<SolveliaButton>(14);
			actions.AddComponentParameter(15, "Variant", Variant.Filled);
			actions.AddComponentParameter(16, "OnClick", EventCallback.Factory.Create(this, Submit));
			// Recomputed on each render: "  " keeps OK disabled, and "a" enables it.
			actions.AddComponentParameter(17, "Disabled", string.IsNullOrWhiteSpace(Value));
			actions.AddAttribute(18, "ChildContent", (RenderFragment)(label => label.AddContent(19, "OK")));
			actions.CloseComponent();
		}));
		builder.CloseComponent();
	}
}
