// Stands in for UnityEngine.UI's Selectable, Button, Slider, Scrollbar, InputField and Dropdown
// (values and events; the host drives them through onClick.Invoke, text + onEndEdit.Invoke, value).
using System;
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.UI
{
	public class Selectable : MonoBehaviour
	{
		[SerializeField] internal Graphic m_TargetGraphic;
		public Image image { get { return m_TargetGraphic as Image; } set { m_TargetGraphic = value; } }
	}

	public class Button : Selectable
	{
		public class ButtonClickedEvent : UnityEvent { }
		internal ButtonClickedEvent m_OnClick = new ButtonClickedEvent();
		public ButtonClickedEvent onClick { get { return m_OnClick; } }
	}

	public class Slider : Selectable
	{
		[SerializeField] internal float m_MaxValue = 1f, m_Value;
		/// <summary>
		/// Unlike Unity, where setting maxValue also clamps the current value to the new range,
		/// this setter leaves value as it is until value is next set.
		/// </summary>
		public float maxValue { get { return m_MaxValue; } set { m_MaxValue = value; } }
		// kept within 0 (the minimum, which nothing changes)..max
		public float value { get { return m_Value; } set { m_Value = Math.Max(0, Math.Min(m_MaxValue, value)); } }
	}

	public class Scrollbar : Selectable
	{
		[SerializeField] internal float m_Value;
		public float value { get { return m_Value; } set { m_Value = Mathf.Clamp01(value); } }
	}

	public class InputField : Selectable
	{
		public class SubmitEvent : UnityEvent<string> { }
		[SerializeField] internal string m_Text = "";
		internal SubmitEvent m_OnEndEdit = new SubmitEvent();
		public string text { get { return m_Text; } set { m_Text = value ?? ""; } }
		public SubmitEvent onEndEdit { get { return m_OnEndEdit; } }
	}

	public class Dropdown : Selectable
	{
		[Serializable]
		public class OptionData
		{
			[SerializeField] internal string m_Text;
			OptionData() { }
			internal OptionData(string text) { m_Text = text; }
			public string text { get { return m_Text; } }
		}

		[SerializeField] internal List<OptionData> m_Options = new List<OptionData>();
		[SerializeField] internal int m_Value;
		public List<OptionData> options { get { return m_Options; } }
		// kept within the options (nothing listens to its change)
		public int value { get { return m_Value; } set { m_Value = Math.Max(0, Math.Min(value, m_Options.Count - 1)); } }
		public void ClearOptions() { m_Options.Clear(); m_Value = 0; }
		public void AddOptions(List<string> options) { foreach (var s in options) m_Options.Add(new OptionData(s)); }
	}
}
