// Stand-in for the Unity engine's UI InputField (no keyboard): the host's `type` command puts the
// typed text into `text`, which the field shows in its textComponent (as '*' for
// ContentType.Password) and hides the placeholder while there is text.
namespace UnityEngine.UI
{
	public class InputField : Selectable
	{
		public enum ContentType
		{
			Standard,
			Password
		}

		private string _text = string.Empty;
		private ContentType _contentType = ContentType.Standard;
		private Text _textComponent;
		private Graphic _placeholder;

		public string text
		{
			get { return _text; }
			set { _text = value ?? string.Empty; updateLabel(); }
		}

		public ContentType contentType
		{
			get { return _contentType; }
			set { _contentType = value; updateLabel(); }
		}

		public Text textComponent
		{
			get { return _textComponent; }
			set { _textComponent = value; updateLabel(); }
		}

		public Graphic placeholder
		{
			get { return _placeholder; }
			set { _placeholder = value; updateLabel(); }
		}

		private void updateLabel()
		{
			if(_textComponent != null)
			{
				_textComponent.text = _contentType == ContentType.Password ? new string('*', _text.Length) : _text;
			}
			if(_placeholder != null)
			{
				_placeholder.enabled = _text.Length == 0;
			}
		}
	}
}
