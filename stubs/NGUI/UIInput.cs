// Stands in for the NGUI UI kit: UIInput, a text field with its label, limits and onChange/onSubmit lists
// (the runner types with value, Insert and Submit).
using System.Collections.Generic;
using System.Text;
using UnityEngine;

public class UIInput : MonoBehaviour
{
	public enum InputType
	{
		Standard,
		AutoCorrect,
		Password,
	}

	public enum Validation
	{
		None,
		Integer,
		Float,
		Alphanumeric,
		Username,
		Name,
		Filename,
	}

	public enum KeyboardType
	{
		Default = 0,
		ASCIICapable = 1,
		NumbersAndPunctuation = 2,
		URL = 3,
		NumberPad = 4,
		PhonePad = 5,
		NamePhonePad = 6,
		EmailAddress = 7,
	}

	public enum OnReturnKey
	{
		Default,
		Submit,
		NewLine,
	}

	public delegate char OnValidate(string text, int charIndex, char addedChar);

	// The input whose onChange or onSubmit list is running.
	public static UIInput current;

	// The input that has the focus.
	public static UIInput selection;

	public UILabel label;
	public InputType inputType = InputType.Standard;
	public KeyboardType keyboardType = KeyboardType.Default;
	public bool hideInput = false;
	public Validation validation = Validation.None;
	public int characterLimit = 0;
	public string savedAs;
	public Color activeTextColor = Color.white;
	public List<EventDelegate> onSubmit = new List<EventDelegate>();
	public List<EventDelegate> onChange = new List<EventDelegate>();
	public OnValidate onValidate;

	[SerializeField] protected string mValue;

	[System.NonSerialized] protected string mDefaultText = "";
	[System.NonSerialized] protected Color mDefaultColor = Color.white;
	[System.NonSerialized] protected bool mDoInit = true;

	public string defaultText
	{
		get
		{
			if (mDoInit) Init();
			return mDefaultText;
		}
		set
		{
			if (mDoInit) Init();
			mDefaultText = value;
			UpdateLabel();
		}
	}

	public string value
	{
		get
		{
			if (mDoInit) Init();
			return mValue ?? "";
		}
		set
		{
			if (mDoInit) Init();
			if (value == null) value = "";
			if (characterLimit > 0 && value.Length > characterLimit) value = value.Substring(0, characterLimit);	// as NGUI's Validate
			if (value == this.value) return;
			mValue = value;
			UpdateLabel();
			ExecuteOnChange();
		}
	}

	public bool isSelected
	{
		get { return selection == this; }
		set
		{
			if (!value)
			{
				if (isSelected) UICamera.selectedObject = null;
			}
			else UICamera.selectedObject = gameObject;
		}
	}

	protected void Init()
	{
		if (!mDoInit || label == null) return;
		mDoInit = false;
		mDefaultText = label.text;
		mDefaultColor = label.color;
		UpdateLabel();
	}

	protected virtual void Start()
	{
		if (mDoInit) Init();
	}

	protected virtual void OnSelect(bool isSelected)
	{
		if (mDoInit) Init();
		if (isSelected)
		{
			selection = this;
			if (label != null) label.color = activeTextColor;
		}
		else if (selection == this)
		{
			selection = null;
			if (label != null) label.color = string.IsNullOrEmpty(mValue) ? mDefaultColor : activeTextColor;
		}
		UpdateLabel();
	}

	protected virtual void OnDisable()
	{
		if (selection == this) isSelected = false;
	}

	// Types text at the end, as a keyboard would: each character is validated and the limit kept.
	public void Insert(string text)
	{
		if (string.IsNullOrEmpty(text)) return;
		StringBuilder sb = new StringBuilder(value);
		for (int i = 0; i < text.Length; ++i)
		{
			if (characterLimit > 0 && sb.Length >= characterLimit) break;
			char c = text[i];
			if (c == '\b')
			{
				if (sb.Length > 0) sb.Length -= 1;
				continue;
			}
			if (onValidate != null) c = onValidate(sb.ToString(), sb.Length, c);
			else if (validation != Validation.None) c = Validate(sb.ToString(), sb.Length, c);
			if (c != 0) sb.Append(c);
		}
		value = sb.ToString();
	}

	// The return key: runs onSubmit.
	public void Submit()
	{
		// Unlike NGUI, which runs onSubmit only when no other input's list is running (current is
		// null), this stub always runs it and then sets current back to null.
		if (!gameObject.activeInHierarchy || !enabled) return;
		current = this;
		EventDelegate.Execute(onSubmit);
		current = null;
		SaveToPlayerPrefs(mValue);
	}

	protected void ExecuteOnChange()
	{
		if (current != null || !EventDelegate.IsValid(onChange)) return;
		current = this;
		EventDelegate.Execute(onChange);
		current = null;
	}

	void SaveToPlayerPrefs(string val)
	{
		if (string.IsNullOrEmpty(savedAs)) return;
		if (string.IsNullOrEmpty(val)) PlayerPrefs.DeleteKey(savedAs);
		else PlayerPrefs.SetString(savedAs, val);
	}

	// Shows the value (or the default text when empty and not focused) in the label.
	public void UpdateLabel()
	{
		if (label == null) return;
		if (mDoInit) Init();
		string v = mValue ?? "";
		if (string.IsNullOrEmpty(v) && !isSelected)
		{
			label.text = mDefaultText;
			label.color = mDefaultColor;
			return;
		}
		if (inputType == InputType.Password || hideInput) label.text = new string('*', v.Length);
		else label.text = v;
	}

	// Keeps only the characters the validation allows (0 drops the character).
	protected char Validate(string text, int pos, char ch)
	{
		switch (validation)
		{
			case Validation.Integer:
				if (ch >= '0' && ch <= '9') return ch;
				if (ch == '-' && pos == 0 && !text.Contains("-")) return ch;
				return (char)0;
			case Validation.Float:
				if (ch >= '0' && ch <= '9') return ch;
				if (ch == '-' && pos == 0 && !text.Contains("-")) return ch;
				if (ch == '.' && !text.Contains(".")) return ch;
				return (char)0;
			case Validation.Alphanumeric:
				if ((ch >= 'A' && ch <= 'Z') || (ch >= 'a' && ch <= 'z') || (ch >= '0' && ch <= '9')) return ch;
				return (char)0;
			case Validation.Username:
				if (ch >= 'A' && ch <= 'Z') return (char)(ch - 'A' + 'a');
				if ((ch >= 'a' && ch <= 'z') || (ch >= '0' && ch <= '9')) return ch;
				return (char)0;
			case Validation.Filename:
				if (ch == ':' || ch == '/' || ch == '\\' || ch == '<' || ch == '>' || ch == '|' || ch == '^' || ch == '*' || ch == ';' || ch == '"' || ch == '`' || ch == '\t' || ch == '\n') return (char)0;
				return ch;
			case Validation.Name:
				// This stub only filters characters here. NGUI's Name validation also fixes the
				// letter case: it capitalises a letter that follows a space and lowercases a
				// capital that follows any other character.
				if ((ch >= 'A' && ch <= 'Z') || (ch >= 'a' && ch <= 'z') || ch == ' ' || ch == '\'') return ch;
				return (char)0;
		}
		return ch;
	}
}
