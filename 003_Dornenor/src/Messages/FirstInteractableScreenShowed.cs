using Dornenor.Contracts.Dispatchers;
using Dornenor.Contracts.Loggers;
using Dornenor.Loggers.Attributes;
using Dornenor.Serializers.Attributes;
using System.Text.Json.Serialization;

namespace Dornenor.Messages;

/// <summary>
/// Logs when the first interactable screen is showed.
/// </summary>
[Event("When the first interactable screen was showed.", DiagnosticLevel.Optional, DataClassification.ProductServicePerformance, EventType.ApplicationLogic)]
[JsonDiscriminator("[Infrastructure] First Interactable Screen Showed")]
public class FirstInteractableScreenShowed : Message, IInternalDispatchable
{
	/// <summary>
	/// The name of the viewmodel class that's interactable.
	/// </summary>
	[Log("The name of the viewmodel class that's interactable.")]
	public string ViewModelName { get; }

	/// <summary>
	/// Takes the viewmodel name, not an instance, so only a string is logged.
	/// </summary>
	public FirstInteractableScreenShowed(string viewModelName)
	{
		ViewModelName = viewModelName;
	}

	/// <summary>
	/// Used only when deserializing; ViewModelName is getter-only and stays null here.
	/// </summary>
	[JsonConstructor]
	private FirstInteractableScreenShowed()
	{
	}
}
