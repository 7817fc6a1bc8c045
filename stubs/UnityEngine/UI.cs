// Stand-in for Unity: UI widgets and the event system (plain data, no drawing).
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UnityEngine.EventSystems
{
	/// <summary>
	/// Imitates Unity's UI event system and widgets as plain state: the host says what the pointer
	/// is over and sends hover and click through the handler interfaces, and widgets keep their
	/// values and fire their events without drawing or layout.
	/// </summary>
	public interface IEventSystemHandler
	{
	}

	public interface IPointerClickHandler : IEventSystemHandler
	{
		void OnPointerClick(PointerEventData eventData);
	}

	public interface IPointerEnterHandler : IEventSystemHandler
	{
		void OnPointerEnter(PointerEventData eventData);
	}

	public interface IPointerExitHandler : IEventSystemHandler
	{
		void OnPointerExit(PointerEventData eventData);
	}

	public class PointerEventData
	{
		public enum InputButton
		{
			Left
		}

		public Vector2 position;
		public InputButton button;

		/// <summary>
		/// The eventSystem argument is ignored in this stub, whereas Unity's PointerEventData keeps
		/// it as the event data's event system.
		/// </summary>
		public PointerEventData(EventSystem eventSystem)
		{
		}
	}

	public struct RaycastResult
	{
		public GameObject gameObject;
	}

	public abstract class UIBehaviour : MonoBehaviour
	{
		public virtual bool IsActive()
		{
			return isActiveAndEnabled;
		}
	}

	/// <summary>The pointer is whatever the host says it is over (hover/click); it is kept static so it outlives any one EventSystem object.</summary>
	public class EventSystem : UIBehaviour
	{
		static GameObject hovered;

		public static EventSystem current { get; private set; }

		void OnEnable()
		{
			current = this;
		}

		void OnDisable()
		{
			if (current == this)
			{
				current = null;
			}
		}

		public bool IsPointerOverGameObject()
		{
			return hovered != null && hovered.activeInHierarchy;
		}

		/// <summary>
		/// Unlike Unity, which runs every raycaster and sorts the hits, this stub returns the
		/// hovered object and then its parents, nearest first, or nothing when the pointer is off
		/// the UI.
		/// </summary>
		public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults)
		{
			raycastResults.Clear();
			if (IsPointerOverGameObject())
			{
				foreach (GameObject go in chain(hovered))
				{
					raycastResults.Add(new RaycastResult { gameObject = go });
				}
			}
		}

		// ---- host side: the player's hands ----

		/// <summary>The pointer is now over target (null: off the UI). Exit goes up the old element's parents and enter up the new one's, short of their common parent, as in Unity.</summary>
		public static void hover(GameObject target)
		{
			if (target == hovered)
			{
				return;
			}
			List<GameObject> before = chain(hovered), after = chain(target);
			hovered = target;
			PointerEventData data = new PointerEventData(current) { position = Input.mousePosition };
			foreach (GameObject go in before)
			{
				if (!after.Contains(go))
				{
					execute<IPointerExitHandler>(go, h => h.OnPointerExit(data));
				}
			}
			foreach (GameObject go in after)
			{
				if (!before.Contains(go))
				{
					execute<IPointerEnterHandler>(go, h => h.OnPointerEnter(data));
				}
			}
		}

		/// <summary>hover(target), then a left click: the first object up from target with a click handler (Button, Toggle or a script) gets it. True if something acted.</summary>
		public static bool click(GameObject target)
		{
			hover(target);
			if (target == null || !target.activeInHierarchy)
			{
				return false;
			}
			PointerEventData data = new PointerEventData(current) { position = Input.mousePosition, button = PointerEventData.InputButton.Left };
			foreach (GameObject go in chain(target))
			{
				bool handled = false;
				int count = execute<IPointerClickHandler>(go, h =>
				{
					handled |= !(h is Selectable s) || s.IsActive() && s.IsInteractable();
					h.OnPointerClick(data);
				});
				if (count > 0)
				{
					return handled;
				}
			}
			return false;
		}

		internal static void reset()
		{
			hovered = null;
			current = null;
		}

		static List<GameObject> chain(GameObject target)
		{
			List<GameObject> list = new List<GameObject>();
			if (target != null)
			{
				for (Transform t = target.transform; t != null; t = t.parent)
				{
					list.Add(t.gameObject);
				}
			}
			return list;
		}

		/// <summary>Calls every active and enabled handler of type T on go, as ExecuteEvents does; an exception is logged. Returns how many there were.</summary>
		static int execute<T>(GameObject go, Action<T> call) where T : IEventSystemHandler
		{
			int count = 0;
			foreach (T h in go.GetComponents<T>())
			{
				if (h is Behaviour b && !b.isActiveAndEnabled)
				{
					continue;
				}
				count++;
				try
				{
					call(h);
				}
				catch (Exception e)
				{
					Engine.logException(e);
				}
			}
			return count;
		}
	}
}

namespace UnityEngine.UI
{
	public abstract class Graphic : UIBehaviour
	{
		public Color color = Color.white;
	}

	public class Text : Graphic
	{
		public string text = "";

		/// <summary>A plain estimate for a 14 pt font: 7 px per character of the longest line.</summary>
		public float preferredWidth
		{
			get { return string.IsNullOrEmpty(text) ? 0f : text.Split('\n').Max(l => l.Length) * 7f; }
		}

		/// <summary>16 px per line.</summary>
		public float preferredHeight
		{
			get { return string.IsNullOrEmpty(text) ? 0f : text.Split('\n').Length * 16f; }
		}
	}

	public class Image : Graphic
	{
		public Sprite sprite;
		float fill = 1f;

		public float fillAmount
		{
			get { return fill; }
			set { fill = Mathf.Clamp01(value); }
		}
	}

	public class Selectable : UIBehaviour
	{
		public bool interactable = true;

		public virtual bool IsInteractable()
		{
			return interactable;
		}
	}

	public class Button : Selectable, IPointerClickHandler
	{
		[Serializable]
		public class ButtonClickedEvent : UnityEvent
		{
		}

		public ButtonClickedEvent onClick = new ButtonClickedEvent();

		public virtual void OnPointerClick(PointerEventData eventData)
		{
			if (eventData.button == PointerEventData.InputButton.Left && IsActive() && IsInteractable())
			{
				onClick.Invoke();
			}
		}
	}

	public class Toggle : Selectable, IPointerClickHandler
	{
		[Serializable]
		public class ToggleEvent : UnityEvent<bool>
		{
		}

		public ToggleEvent onValueChanged = new ToggleEvent();
		bool on;

		public bool isOn
		{
			get { return on; }
			set
			{
				if (on != value)
				{
					on = value;
					onValueChanged.Invoke(on);
				}
			}
		}

		public virtual void OnPointerClick(PointerEventData eventData)
		{
			if (eventData.button == PointerEventData.InputButton.Left && IsActive() && IsInteractable())
			{
				isOn = !isOn;
			}
		}
	}

	public class Slider : Selectable
	{
		[Serializable]
		public class SliderEvent : UnityEvent<float>
		{
		}

		public SliderEvent onValueChanged = new SliderEvent();
		/// <summary>
		/// This stub never moves fillRect, whereas Unity's Slider resizes it to match the value.
		/// </summary>
		public RectTransform fillRect;
		float min, max = 1f, current;
		bool whole;

		public float minValue
		{
			get { return min; }
			set { min = value; set(current); }
		}

		public float maxValue
		{
			get { return max; }
			set { max = value; set(current); }
		}

		public bool wholeNumbers
		{
			get { return whole; }
			set { whole = value; set(current); }
		}

		public float value
		{
			get { return whole ? Mathf.Round(current) : current; }
			set { set(value); }
		}

		void set(float input)
		{
			float v = Mathf.Clamp(input, min, max);
			if (whole)
			{
				v = Mathf.Round(v);
			}
			if (v != current)
			{
				current = v;
				onValueChanged.Invoke(v);
			}
		}
	}

	public class Dropdown : Selectable
	{
		[Serializable]
		public class OptionData
		{
			public string text;

			public OptionData()
			{
			}

			public OptionData(string text)
			{
				this.text = text;
			}
		}

		[Serializable]
		public class DropdownEvent : UnityEvent<int>
		{
		}

		public List<OptionData> options = new List<OptionData>();
		public DropdownEvent onValueChanged = new DropdownEvent();
		int current;

		/// <summary>As Unity: ignored while there are no options, clamped to them, event only on a change.</summary>
		public int value
		{
			get { return current; }
			set
			{
				if (value == current || options.Count == 0)
				{
					return;
				}
				current = Mathf.Clamp(value, 0, options.Count - 1);
				onValueChanged.Invoke(current);
			}
		}
	}

	public class InputField : Selectable
	{
		[Serializable]
		public class SubmitEvent : UnityEvent<string>
		{
		}

		[Serializable]
		public class OnChangeEvent : UnityEvent<string>
		{
		}

		public Text textComponent;
		public SubmitEvent onEndEdit = new SubmitEvent();
		public OnChangeEvent onValueChanged = new OnChangeEvent();
		string current = "";

		public string text
		{
			get { return current; }
			set
			{
				value = value ?? "";
				if (value == current)
				{
					return;
				}
				current = value;
				if (textComponent != null)
				{
					textComponent.text = value;
				}
				onValueChanged.Invoke(value);
			}
		}
	}

	public class ScrollRect : UIBehaviour
	{
		public RectTransform content;
		public Vector2 normalizedPosition;

		public float verticalNormalizedPosition
		{
			get { return normalizedPosition.y; }
			// This stub only stores the value, whereas Unity's ScrollRect moves content to the new
			// position.
			set { normalizedPosition.y = value; }
		}
	}
}
