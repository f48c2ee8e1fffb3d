// Stands in for the Unity engine's UI (UnityEngine.UI and UnityEngine.Events), which can't be had
// here: the widgets that the game scripts read and write, and the click event. Not the engine's code.
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.Events {

	public delegate void UnityAction();

	public class UnityEvent {
		private UnityAction calls;

		public void AddListener(UnityAction call) {
			calls += call;
		}

		public void Invoke() {
			if (calls != null) {
				calls();
			}
		}
	}
}

namespace UnityEngine.UI {

	public class Text : MonoBehaviour {
		public string text;
	}

	public class Button : MonoBehaviour {
		public UnityEvent onClick = new UnityEvent();
	}

	public class InputField : MonoBehaviour {
		public string text = string.Empty;
	}

	public class RawImage : MonoBehaviour {
		public Texture texture;
	}

	public class Dropdown : MonoBehaviour {
		public class OptionData {
			public string text;
		}

		public List<OptionData> options = new List<OptionData>();
		public int value;

		public void ClearOptions() {
			options.Clear();
			value = 0;
		}

		public void AddOptions(List<string> options) {
			foreach (string option in options) {
				this.options.Add(new OptionData { text = option });
			}
		}
	}
}
