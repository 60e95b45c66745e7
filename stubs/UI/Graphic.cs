// Stands in for UnityEngine.UI's Graphic, Text and Image (state only, no drawing).
namespace UnityEngine.UI
{
	public class Graphic : MonoBehaviour
	{
		[SerializeField] internal Color m_Color = Color.white;
		public Color color { get { return m_Color; } set { m_Color = value; } }
		public RectTransform rectTransform { get { return transform as RectTransform; } }
	}

	public class Text : Graphic
	{
		[SerializeField] internal string m_Text = "";
		[SerializeField] internal int m_FontSize = 14;
		public string text { get { return m_Text; } set { m_Text = value ?? ""; } }
		public int fontSize { get { return m_FontSize; } set { m_FontSize = value; } }
		// no wrapping: one line per '\n', each fontSize high
		public float preferredHeight { get { return m_Text.Split('\n').Length * m_FontSize; } }
	}

	public class Image : Graphic
	{
		[SerializeField] internal Sprite m_Sprite;
		public Sprite sprite { get { return m_Sprite; } set { m_Sprite = value; } }
	}
}
