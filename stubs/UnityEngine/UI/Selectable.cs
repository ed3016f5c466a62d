// Stand-in for the Unity engine's UnityEngine.UI controls (Selectable, Button, InputField, Dropdown), written for this build: see README.
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public struct ColorBlock
	{
		public Color normalColor { get; set; }
		public Color disabledColor { get; set; }
	}

	// Controls hold their state and raise their events; nothing is drawn, and only a focused InputField reads input (the typed text).
	public class Selectable : UIBehaviour, ISelectHandler, IDeselectHandler
	{
		public bool interactable { get; set; } = true;
		public ColorBlock colors { get; set; } = new ColorBlock { normalColor = Color.white, disabledColor = new Color(0.78f, 0.78f, 0.78f, 0.5f) };

		// Interactable when it is and no enabled CanvasGroup above it (up to one ignoring its parents) forbids it.
		public virtual bool IsInteractable()
		{
			if (!interactable) return false;
			for (Transform t = transform; t != null; t = t.parent)
				foreach (CanvasGroup g in t.GetComponents<CanvasGroup>())
					if (g.enabled && !g.interactable) return false;
			return true;
		}

		public virtual void OnSelect(BaseEventData eventData) { }
		public virtual void OnDeselect(BaseEventData eventData) { }
	}

	public class Button : Selectable
	{
		public class ButtonClickedEvent : UnityEvent { }
		public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();
	}

	public class InputField : Selectable
	{
		public class SubmitEvent : UnityEvent<string> { }
		public string text { get; set; } = "";
		public bool isFocused { get; private set; }
		public SubmitEvent onEndEdit { get; set; } = new SubmitEvent();

		int focusFrame;
		bool replaceText;

		// Focusing selects the whole text, so the first typed character replaces it; the characters typed in the frame that focused it are not taken.
		public void ActivateInputField() { if (IsActive() && IsInteractable() && !isFocused) { isFocused = replaceText = true; focusFrame = Time.frameCount; } }
		public void DeactivateInputField() { if (!isFocused) return; isFocused = false; onEndEdit.Invoke(text); }

		// While focused it takes the frame's typed characters: Backspace deletes, Return ends the editing.
		void Update()
		{
			if (!isFocused || Time.frameCount == focusFrame) return;
			foreach (char c in Input.inputString)
			{
				if (c == '\n' || c == '\r') { DeactivateInputField(); return; }
				if (replaceText) text = "";
				replaceText = false;
				text = c != '\b' ? text + c : text.Length > 0 ? text.Substring(0, text.Length - 1) : text;
			}
		}
	}

	public class Dropdown : Selectable
	{
		public int value { get; set; }
	}
}
