/*
 * Tracks the reading (phonetic text) of IME compositions on WPF input elements and keeps IME
 * settings per element, both through attached properties. Setting ReadingStringOutputMode to a
 * value other than None hooks three composition events on the element. Start, update and final
 * text input then gather the reading in thread-static fields, and on commit that reading is
 * converted by the kana mode, stored in ReadingString on the editor and raised as the bubbling
 * ResultString event. AllowSaveImeStatus hooks keyboard-focus changes so the IME state is saved
 * when focus enters and restored when it leaves. A lazily created Instance per thread mirrors the
 * current IME state in read-only properties. The composition fields are shared by every element on
 * a thread, so they depend on start, update and input events arriving in that order.
 */
using GrapeCity.Common;
using GrapeCity.Windows.Text.Filters;
using GrapeCity.Wpf.SpreadSheet.CellType.Editors;
using System;
using System.ComponentModel;
using System.Text;
using System.Windows;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;

[LicenseProvider(typeof(SpreadLicenseProvider))]
internal class ImeStateObserver : DependencyObject
{
	/// <summary>
	/// Latest composition text of the current segment that passed IsValidReadingString. It is
	/// cleared at composition start, after a conversion is detected, and at commit.
	/// </summary>
	[ThreadStatic]
	private static string _kana;
	/// <summary>
	/// Set only when a FrameworkTextComposition starts. Update events are ignored while it is
	/// false, and commit resets it.
	/// </summary>
	[ThreadStatic]
	private static bool _compositionStarted = false;
	/// <summary>
	/// Thread-static, so each UI thread gets its own observer, created on first access to Instance.
	/// </summary>
	[ThreadStatic]
	private static ImeStateObserver _instance;
	public static readonly DependencyProperty ReadingStringOutputModeProperty;
	public static readonly DependencyProperty ReadingStringKanaModeProperty;
	public static readonly DependencyProperty ReadingStringProperty;
	public static readonly DependencyProperty ImeStateProperty;
	/// <summary>
	/// The key is private, so only this class can write the read-only ImeState property; outside
	/// code only reads ImeStateProperty.
	/// </summary>
	private static readonly DependencyPropertyKey ImeStateKey;
	public static readonly DependencyProperty ImeConversionModeProperty;
	private static readonly DependencyPropertyKey ImeConversionModeKey;
	public static readonly DependencyProperty ImeSentenceModeProperty;
	private static readonly DependencyPropertyKey ImeSentenceModeKey;
	public static readonly DependencyProperty AllowSaveImeStatusProperty;
	public static readonly RoutedEvent ResultStringEvent;
	/// <summary>
	/// Per-element storage for the IME state saved when focus enters. It is read back when focus
	/// leaves and cleared when AllowSaveImeStatus turns false.
	/// </summary>
	private static readonly DependencyProperty InputMethodImeStateProperty;
	private static readonly DependencyProperty InputMethodImeConversionProperty;
	private static readonly DependencyProperty InputMethodImeSentenceModeProperty;
	/// <summary>
	/// Becomes true once an update sees the composition offset move right, so that segment's
	/// reading is added to _confirmedReading only once. It is reset by a later update whose offset
	/// does not advance, and by commit.
	/// </summary>
	[ThreadStatic]
	private static bool _conversionOccurred = false;
	/// <summary>
	/// Text, offset and length of the previous composition update. The next update compares against
	/// them to find the part that was just converted.
	/// </summary>
	[ThreadStatic]
	private static string _compositionString;
	[ThreadStatic]
	private static int _compositionOffset;
	[ThreadStatic]
	private static int _compositionLength;
	/// <summary>
	/// Readings of segments already converted in this composition. At commit they are joined with
	/// _kana.
	/// </summary>
	[ThreadStatic]
	private static string _confirmedReading;
	/// <summary>
	/// Editor text captured at composition start. Commit compares it with the current text to see
	/// whether the editor changed.
	/// </summary>
	[ThreadStatic]
	private static string _editorText;
	internal ImeStateObserver()
	{
		// Every instance is license-checked here; CreateDefaultSetting creates Instance through
		// this constructor.
		SpreadLicenseProvider.ValidateLicense(this, GetType());
	}

	[AttachedPropertyBrowsableForType(typeof(UIElement))]
	[AttachedPropertyBrowsableForType(typeof(UIElement3D))]
	[AttachedPropertyBrowsableForType(typeof(ContentElement))]
	public static ReadingStringOutputMode GetReadingStringOutputMode(DependencyObject element)
	{
		// Validate throws ArgumentNullException for null and ArgumentException for anything other
		// than UIElement, ContentElement or UIElement3D; every public accessor goes through it.
		Validate(element);

		return (ReadingStringOutputMode)element.GetValue(ImeStateObserver.ReadingStringOutputModeProperty);
	}

	public static void SetReadingStringOutputMode(DependencyObject element, ReadingStringOutputMode value)
	{
		Validate(element);

		element.SetValue(ImeStateObserver.ReadingStringOutputModeProperty, value);
	}

	/// <summary>
	/// Only a change to or from None touches the handlers. For example, None to Append adds them
	/// and Append to None removes them, while Append to another non-None mode keeps the existing
	/// ones, so this callback never adds them twice.
	/// </summary>
	private static void OnReadingStringOutputModeChanged(DependencyObject s, DependencyPropertyChangedEventArgs e)
	{
		if (s == null)
		{
			return;
		}

		if (e.OldValue != null && (ReadingStringOutputMode)e.OldValue == ReadingStringOutputMode.None &&
			e.NewValue != null && (ReadingStringOutputMode)e.NewValue != ReadingStringOutputMode.None)
		{
			AddCompositionHandlers(s);
			return;
		}
		if (e.OldValue != null && (ReadingStringOutputMode)e.OldValue != ReadingStringOutputMode.None &&
			e.NewValue != null && (ReadingStringOutputMode)e.NewValue == ReadingStringOutputMode.None)
		{
			RemoveCompositionHandlers(s);
			return;
		}
	}

	/// <summary>
	/// Registered as the ValidateValueCallback, so WPF rejects any value that is not a defined
	/// member of the enum before it is stored.
	/// </summary>
	private static bool IsValidReadingStringOutputMode(object o)
	{
		if (!Enum.IsDefined(typeof(ReadingStringOutputMode), o))
		{
			return false;
		}
		return true;
	}

	[AttachedPropertyBrowsableForType(typeof(UIElement))]
	[AttachedPropertyBrowsableForType(typeof(UIElement3D))]
	[AttachedPropertyBrowsableForType(typeof(ContentElement))]
	public static KanaMode GetReadingStringKanaMode(DependencyObject element)
	{
		Validate(element);

		return (KanaMode)element.GetValue(ImeStateObserver.ReadingStringKanaModeProperty);
	}

	public static void SetReadingStringKanaMode(DependencyObject element, KanaMode value)
	{
		Validate(element);

		element.SetValue(ImeStateObserver.ReadingStringKanaModeProperty, value);
	}

	private static bool IsValidReadingStringKanaMode(object o)
	{
		if (!Enum.IsDefined(typeof(KanaMode), o))
		{
			return false;
		}
		return true;
	}

	[AttachedPropertyBrowsableForType(typeof(UIElement))]
	[AttachedPropertyBrowsableForType(typeof(UIElement3D))]
	[AttachedPropertyBrowsableForType(typeof(ContentElement))]
	public static string? GetReadingString(DependencyObject element)
	{
		Validate(element);

		return (string?)element.GetValue(ImeStateObserver.ReadingStringProperty);
	}

	public static void SetReadingString(DependencyObject element, string? value)
	{
		Validate(element);

		element.SetValue(ImeStateObserver.ReadingStringProperty, value);
	}

	private static void Validate(DependencyObject element)
	{
		if (element == null)
		{
			throw new ArgumentNullException(nameof(element));
		}
		ValidateFrameworkElementOrFrameworkContentElement(element);
	}

	/// <summary>
	/// Resolves which object holds the reading-string properties. For an InputContainer it walks
	/// visual parents to the first EditBase, starting with the parent, so the element itself is
	/// never tested. In every other case, including when no EditBase is found or the input is null,
	/// it returns the input unchanged.
	/// </summary>
	private static DependencyObject GetEditor(DependencyObject focusedElement)
	{
		InputContainer? inputContainer = focusedElement as InputContainer;
		if (inputContainer != null)
		{
			DependencyObject fe = focusedElement;
			while (fe != null)
			{
				fe = VisualTreeHelper.GetParent(fe);
				EditBase? ceb = fe as EditBase;
				if (ceb != null)
				{
					return ceb;
				}
			}
		}

		return focusedElement;
	}

	/// <summary>
	/// Null or empty input is returned as is. For other input, the filter Format is chosen by
	/// kanaMode; a mode not listed in the switch leaves the filter's default Format. Each character
	/// is then handled in turn by the special cases below or by the filter.
	/// </summary>
	private static string ConvertKana(string readingString, KanaMode kanaMode)
	{
		if (String.IsNullOrEmpty(readingString))
		{
			return readingString;
		}

		TextFilter filter = new TextFilter();
		switch (kanaMode)
		{
			case KanaMode.Katakana:
				char katakanaSuffix = 'Ｊ';
				filter.Format = "^KH" + katakanaSuffix;
				break;
			case KanaMode.Hiragana:
				char hiraganaSuffix = 'Ｋ';
				filter.Format = "^KH" + hiraganaSuffix;
				break;
			case KanaMode.KatakanaHalf:
				char halfSuffix = CharClassifier.ConvertHtoF('Z');
				filter.Format = "^" + halfSuffix;
				break;
		}

		var sb = new StringBuilder();
		for (int i = 0; i < readingString.Length; i++)
		{
			// A character CharClassifier reports as half is written as one space in half-width
			// mode and as a full-width space in the other modes.
			if (CharClassifier.IsHalf(readingString[i]))
			{
				if (kanaMode == KanaMode.KatakanaHalf)
					sb.Append(' ');
				else
					sb.Append("　");
				continue;
			}
			else if (readingString[i] == '￥' && kanaMode == KanaMode.KatakanaHalf)
			{
				sb.Append('\\');
				continue;
			}
			else if (readingString[i] == 'ー' || readingString[i] == 'ｰ')
			{
				if (kanaMode != KanaMode.KatakanaHalf)
				{
					sb.Append('ー');
					continue;
				}
			}

			// The filter reads from i and moves loc. Setting i to loc - 1 makes the loop's
			// increment resume at loc; for example, with i = 3 and loc returned as 5, the next
			// pass reads index 5. When Check returns null or empty, the character is left out of
			// the result.
			int loc = i;
			string? s = filter.Check(readingString, ref loc);
			if (s != null && s.Length > 0)
			{
				sb.Append(s);
				i = loc - 1;
			}
		}

		return sb.ToString();
	}

	/// <summary>
	/// Returns false for a null editor or an IME that is not On. If the current conversion mode is
	/// DoNotCare, it falls back to the editor's preferred mode and returns false only when that is
	/// also DoNotCare. The update handler skips tracking whenever this is false.
	/// </summary>
	private static bool IsInputMethodInDictionaryAvailable(DependencyObject? editor)
	{
		if (editor == null)
		{
			return false;
		}
		if (InputMethod.Current.ImeState != InputMethodState.On)
		{
			return false;
		}
		ImeConversionModeValues mode = InputMethod.Current.ImeConversionMode;
		if (mode == ImeConversionModeValues.DoNotCare)
		{
			mode = InputMethod.GetPreferredImeConversionMode(editor);
			if (mode == ImeConversionModeValues.DoNotCare)
			{
				return false;
			}
		}

		return true;
	}

	/// <summary>
	/// Null or empty is not a reading; otherwise every character must pass
	/// IsValidReadingStringCharacter.
	/// </summary>
	private static bool IsValidReadingString(string realReadingString)
	{
		if (string.IsNullOrEmpty(realReadingString))
		{
			return false;
		}


		foreach (var c in realReadingString)
		{
			if (!IsValidReadingStringCharacter(c))
			{
				return false;
			}
		}
		return true;
	}

	/// <summary>
	/// Accepts half characters, members of HanKanaCharacters, and characters whose category is one
	/// of the listed kana or full-width alphanumeric categories. Clearing the UserDictionary flag
	/// first lets a category carrying that flag still equal one of the exact values. A composition
	/// text containing any other category is not taken as a reading.
	/// </summary>
	private static bool IsValidReadingStringCharacter(char c)
	{
		if (CharClassifier.IsHalf(c))
		{
			return true;
		}

		CharacterCategory ret = CharClassifier.GetCharacterFormationTypes(c);

		ret = ret & ~CharacterCategory.UserDictionary;
		if (ret == CharacterCategory.FullWidthKatakana ||
			Array.IndexOf(CharClassifier.HanKanaCharacters, c) != -1 ||
			ret == CharacterCategory.FullWidthAlphaNumeric ||
			ret == CharacterCategory.HiraganaNonProofOfContent ||
			ret == CharacterCategory.HiraganaSmallLetter ||
			ret == CharacterCategory.HiraganaProofOfContent ||
			ret == CharacterCategory.KatakanaNonProofOfContent ||
			ret == CharacterCategory.KatakanaSmallLetter ||
			ret == CharacterCategory.KatakanaProofOfContent)
		{
			return true;
		}

		return false;
	}

	/// <summary>
	/// A stricter check than IsValidReadingString: half characters are not accepted through the
	/// IsHalf shortcut, and hiragana categories are not accepted. Null or empty returns false.
	/// </summary>
	internal static bool IsKanaText(string realReadingString)
	{
		if (string.IsNullOrEmpty(realReadingString))
		{
			return false;
		}

		foreach (var c in realReadingString)
		{
			if (!IsKanaCharacter(c))
			{
				return false;
			}
		}
		return true;
	}

	private static bool IsKanaCharacter(char c)
	{
		CharacterCategory ret = CharClassifier.GetCharacterFormationTypes(c);

		ret = ret & ~CharacterCategory.UserDictionary;
		if (ret == CharacterCategory.FullWidthKatakana ||
			Array.IndexOf(CharClassifier.HanKanaCharacters, c) != -1 ||
			ret == CharacterCategory.FullWidthAlphaNumeric)
		{
			return true;
		}

		return false;
	}

	/// <summary>
	/// Each read-only property is taken from its key right after registration, so the key and its
	/// property stay paired. [ThreadStatic] initializers run only on the thread that runs this
	/// constructor; on any other thread _kana starts as null until a composition start sets it.
	/// </summary>
	static ImeStateObserver()
	{
		_kana = String.Empty;
		ImeStateKey =
			DependencyProperty.RegisterReadOnly("ImeState", typeof(InputMethodState), typeof(ImeStateObserver), new FrameworkPropertyMetadata());
		ImeStateProperty = ImeStateKey.DependencyProperty;
		ImeConversionModeKey =
			DependencyProperty.RegisterReadOnly("ImeConversionMode", typeof(ImeConversionModeValues), typeof(ImeStateObserver), new FrameworkPropertyMetadata());
		ImeConversionModeProperty = ImeConversionModeKey.DependencyProperty;
		ImeSentenceModeKey =
			DependencyProperty.RegisterReadOnly("ImeSentenceMode", typeof(ImeSentenceModeValues), typeof(ImeStateObserver), new FrameworkPropertyMetadata());
		ImeSentenceModeProperty = ImeSentenceModeKey.DependencyProperty;
		AllowSaveImeStatusProperty =
			DependencyProperty.RegisterAttached("AllowSaveImeStatus", typeof(bool), typeof(ImeStateObserver), new FrameworkPropertyMetadata(false, new PropertyChangedCallback(OnAllowSaveImeStatusChanged)));
		ResultStringEvent =
		EventManager.RegisterRoutedEvent("ResultString", RoutingStrategy.Bubble, typeof(ResultStringEventHandler), typeof(ImeStateObserver));
		InputMethodImeStateProperty =
			DependencyProperty.Register("InputMethodImeState", typeof(InputMethodState), typeof(ImeStateObserver));
		InputMethodImeConversionProperty =
			DependencyProperty.Register("InputMethodImeConversion", typeof(ImeConversionModeValues), typeof(ImeStateObserver));
		InputMethodImeSentenceModeProperty =
			DependencyProperty.Register("InputMethodImeSentenceMode", typeof(ImeSentenceModeValues), typeof(ImeStateObserver));

		// The default of None means no composition handlers exist until the mode is changed.
		// Invalid enum values are rejected by IsValidReadingStringOutputMode.
		ReadingStringOutputModeProperty = DependencyProperty.RegisterAttached("ReadingStringOutputMode", typeof(ReadingStringOutputMode), typeof(ImeStateObserver), new FrameworkPropertyMetadata(ReadingStringOutputMode.None, new PropertyChangedCallback(OnReadingStringOutputModeChanged)), new ValidateValueCallback(IsValidReadingStringOutputMode));
		ReadingStringKanaModeProperty = DependencyProperty.RegisterAttached("ReadingStringKanaMode", typeof(KanaMode), typeof(ImeStateObserver), new FrameworkPropertyMetadata(KanaMode.KatakanaHalf), new ValidateValueCallback(IsValidReadingStringKanaMode));
		// ReadingString binds two-way by default and updates its source on PropertyChanged, so a
		// bound source sees each committed reading at once.
		ReadingStringProperty = DependencyProperty.RegisterAttached("ReadingString", typeof(string), typeof(ImeStateObserver), new FrameworkPropertyMetadata(string.Empty, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault | FrameworkPropertyMetadataOptions.Journal, null, null, false, UpdateSourceTrigger.PropertyChanged));
	}

	/// <summary>
	/// Subscribes to state changes of this thread's InputMethod and seeds the read-only mirrors
	/// from it. If InputMethod.Current is null, _instance stays null and the next Instance access
	/// tries again.
	/// </summary>
	private static void CreateDefaultSetting()
	{
		InputMethod im = InputMethod.Current;
		if (im != null)
		{
			ImeStateObserver d = new ImeStateObserver();

			im.StateChanged += new InputMethodStateChangedEventHandler(OnStateChanged);
			d.SetValue(ImeStateKey, im.ImeState);
			d.SetValue(ImeConversionModeKey, im.ImeConversionMode);
			d.SetValue(ImeSentenceModeKey, im.ImeSentenceMode);

			_instance = d;
		}
	}

	[AttachedPropertyBrowsableForType(typeof(UIElement))]
	[AttachedPropertyBrowsableForType(typeof(UIElement3D))]
	[AttachedPropertyBrowsableForType(typeof(ContentElement))]
	public static bool GetAllowSaveImeStatus(DependencyObject element)
	{
		Validate(element);

		return (bool)element.GetValue(ImeStateObserver.AllowSaveImeStatusProperty);
	}

	public static void SetAllowSaveImeStatus(DependencyObject element, bool value)
	{
		Validate(element);

		element.SetValue(ImeStateObserver.AllowSaveImeStatusProperty, value);
	}

	/// <summary>
	/// True subscribes the focus handler. False unsubscribes it and clears the saved state. WPF
	/// calls this only when the value actually changes, so setting true twice does not subscribe
	/// twice.
	/// </summary>
	private static void OnAllowSaveImeStatusChanged(DependencyObject element, DependencyPropertyChangedEventArgs e)
	{
		if (element == null)
		{
			return;
		}

		if ((bool)e.NewValue)
		{
			Connect(element);
		}
		else if (e.NewValue == null || !(bool)e.NewValue)
		{
			Disconnect(element);
			ClearInputMethodState(element);
		}
	}

	/// <summary>
	/// Created lazily per thread. This can return null when the thread has no current InputMethod.
	/// </summary>
	public static ImeStateObserver? Instance
	{
		get
		{
			if (_instance is null)
			{
				CreateDefaultSetting();
			}
			return _instance;
		}
	}

	/// <summary>
	/// Kept current by OnStateChanged; it only reads the value mirrored from the IME.
	/// </summary>
	public InputMethodState ImeState
	{
		get { return (InputMethodState)GetValue(ImeStateProperty); }
	}

	public ImeConversionModeValues ImeConversionMode
	{
		get { return (ImeConversionModeValues)GetValue(ImeConversionModeProperty); }
	}

	public ImeSentenceModeValues ImeSentenceMode
	{
		get { return (ImeSentenceModeValues)GetValue(ImeSentenceModeProperty); }
	}

	/// <summary>
	/// Registration goes through EditorEventRouter, the same router commit uses to raise
	/// ResultString on the editor.
	/// </summary>
	public static void AddResultStringHandler(DependencyObject d, ResultStringEventHandler handler)
	{
		Validate(d);

		RoutedEvent routedEvent = ResultStringEvent;

		EditorEventRouter.AddHandler(d, routedEvent, handler);
	}

	public static void RemoveResultStringHandler(DependencyObject d, ResultStringEventHandler handler)
	{
		Validate(d);

		RoutedEvent routedEvent = ResultStringEvent;

		EditorEventRouter.RemoveHandler(d, routedEvent, handler);
	}

	[System.Security.SecuritySafeCriticalAttribute, System.Security.Permissions.SecurityPermission(System.Security.Permissions.SecurityAction.LinkDemand, UnmanagedCode = true)]
	public static string[] GetReadings(string readingString)
	{
		AssertHelper.Demand(typeof(ImeStateObserver), null);

		if (readingString == null)
		{
			throw new ArgumentNullException("readingString");
		}

		ImeDictionary dictionary = new ImeDictionary();
		return dictionary.GetReadings("MSIME.Japan", ImeConstants.ReadingApi.ReadingToResult, ImeConstants.ResultApi.Default, readingString);
	}

	[System.Security.SecuritySafeCriticalAttribute, System.Security.Permissions.SecurityPermission(System.Security.Permissions.SecurityAction.LinkDemand, UnmanagedCode = true)]
	public static string[] GetResultStrings(string resultString)
	{
		AssertHelper.Demand(typeof(ImeStateObserver), null);

		if (resultString == null)
		{
			throw new ArgumentNullException("resultString");
		}

		ImeDictionary dictionary = new ImeDictionary();
		return dictionary.GetReadings("MSIME.Japan", ImeConstants.ReadingApi.ResultToReading, ImeConstants.ResultApi.Default, resultString);
	}

	private static void ValidateFrameworkElementOrFrameworkContentElement(
		DependencyObject e)
	{
		if (!(e is UIElement) && !(e is ContentElement) && !(e is UIElement3D))
		{
			throw new ArgumentException(SR.GetString("ArgumentException.RoutedEventHelper.Invalid_IInputElement", e.GetType()));
		}
	}

	/// <summary>
	/// Copies into Instance only the parts the event reports as changed, through the private keys.
	/// It returns early when there is no Instance or no current InputMethod.
	/// </summary>
	private static void OnStateChanged(object sender, InputMethodStateChangedEventArgs e)
	{
		InputMethod inputMethod = InputMethod.Current;
		if (Instance is null || inputMethod == null)
		{
			return;
		}

		if (e.IsImeStateChanged)
		{
			Instance.SetValue(ImeStateKey, inputMethod.ImeState);
		}

		if (e.IsImeConversionModeChanged)
		{
			Instance.SetValue(ImeConversionModeKey, inputMethod.ImeConversionMode);
		}

		if (e.IsImeSentenceModeChanged)
		{
			Instance.SetValue(ImeSentenceModeKey, inputMethod.ImeSentenceMode);
		}
	}

	/// <summary>
	/// The three element kinds are separate hierarchies, so at most one branch subscribes. Any
	/// other type is ignored silently.
	/// </summary>
	private static void Connect(DependencyObject s)
	{
		if (s == null)
		{
			return;
		}

		UIElement? uie = s as UIElement;
		if (uie != null)
		{
			uie.IsKeyboardFocusWithinChanged += new DependencyPropertyChangedEventHandler(OnIsKeyboardFocusWithinChanged);
			return;
		}

		ContentElement? ce = s as ContentElement;
		if (ce != null)
		{
			ce.IsKeyboardFocusWithinChanged += new DependencyPropertyChangedEventHandler(OnIsKeyboardFocusWithinChanged);
			return;
		}

		UIElement3D? uie3 = s as UIElement3D;
		if (uie3 != null)
		{
			uie3.IsKeyboardFocusWithinChanged += new DependencyPropertyChangedEventHandler(OnIsKeyboardFocusWithinChanged);
			return;
		}
	}

	/// <summary>
	/// Delegates compare equal by target and method, so the new delegate here removes the one
	/// Connect added.
	/// </summary>
	private static void Disconnect(DependencyObject s)
	{
		if (s == null)
		{
			return;
		}

		UIElement? uie = s as UIElement;
		if (uie != null)
		{
			uie.IsKeyboardFocusWithinChanged -= new DependencyPropertyChangedEventHandler(OnIsKeyboardFocusWithinChanged);
			return;
		}

		ContentElement? ce = s as ContentElement;
		if (ce != null)
		{
			ce.IsKeyboardFocusWithinChanged -= new DependencyPropertyChangedEventHandler(OnIsKeyboardFocusWithinChanged);
			return;
		}

		UIElement3D? uie3 = s as UIElement3D;
		if (uie3 != null)
		{
			uie3.IsKeyboardFocusWithinChanged -= new DependencyPropertyChangedEventHandler(OnIsKeyboardFocusWithinChanged);
			return;
		}
	}

	/// <summary>
	/// Re-checks AllowSaveImeStatus on the sender. Gaining focus saves the IME state. Losing focus
	/// first records the current state as the element's preference and then restores the state
	/// saved on entry. That order matters because RestoreImeState overwrites the very InputMethod
	/// values that PreferCurrentIMEState reads.
	/// </summary>
	private static void OnIsKeyboardFocusWithinChanged(object sender, DependencyPropertyChangedEventArgs e)
	{
		DependencyObject? sourceUIElement = sender as DependencyObject;

		if (sourceUIElement == null)
		{
			return;
		}

		if (!GetAllowSaveImeStatus(sourceUIElement))
		{
			return;
		}

		if ((bool)e.NewValue)
		{
			UpdateSavedImeState(sourceUIElement);
		}
		else if (!(bool)e.NewValue)
		{
			PreferCurrentIMEState(sourceUIElement);
			RestoreImeState(sourceUIElement);
		}
	}

	private static void UpdateSavedImeState(DependencyObject s)
	{
		InputMethod inputMethod = InputMethod.Current;
		if (inputMethod == null || s == null)
		{
			return;
		}

		// Save current IME state
		s.SetValue(InputMethodImeStateProperty, inputMethod.ImeState);
		// The conversion mode is saved through FilterImeConversionMode, so the Roman flag is not
		// kept for the four combinations it handles.
		s.SetValue(InputMethodImeConversionProperty, FilterImeConversionMode(inputMethod.ImeConversionMode));
		s.SetValue(InputMethodImeSentenceModeProperty, inputMethod.ImeSentenceMode);
	}

	private static void RestoreImeState(DependencyObject s)
	{
		InputMethod inputMethod = InputMethod.Current;
		if (inputMethod == null || s == null)
		{
			return;
		}

		// Restore IME state
		inputMethod.ImeState = (InputMethodState)s.GetValue(InputMethodImeStateProperty);
		// If focus leaves without a save ever happening, these reads return the properties'
		// default values.
		inputMethod.ImeConversionMode = (ImeConversionModeValues)s.GetValue(InputMethodImeConversionProperty);
		inputMethod.ImeSentenceMode = (ImeSentenceModeValues)s.GetValue(InputMethodImeSentenceModeProperty);
	}

	private static void PreferCurrentIMEState(DependencyObject s)
	{
		InputMethod inputMethod = InputMethod.Current;
		if (inputMethod == null || s == null)
		{
			return;
		}

		// Update prefernce by current IME state
		InputMethod.SetPreferredImeState(s, inputMethod.ImeState);
		InputMethod.SetPreferredImeConversionMode(s, FilterImeConversionMode(inputMethod.ImeConversionMode));
		InputMethod.SetPreferredImeSentenceMode(s, inputMethod.ImeSentenceMode);
	}

	private static void ClearInputMethodState(DependencyObject? s)
	{
		if (s == null)
		{
			return;
		}

		// Clear saved IME setting
		s.ClearValue(InputMethodImeStateProperty);
		s.ClearValue(InputMethodImeConversionProperty);
		s.ClearValue(InputMethodImeSentenceModeProperty);
	}

	/// <summary>
	/// Clears Roman only for the four exact combinations listed. For example,
	/// Native|FullShape|Roman becomes Native|FullShape, while Native|Roman matches none of them and
	/// is returned unchanged.
	/// </summary>
	private static ImeConversionModeValues FilterImeConversionMode(ImeConversionModeValues mode)
	{
		if (mode == (ImeConversionModeValues.Native | ImeConversionModeValues.Katakana | ImeConversionModeValues.FullShape | ImeConversionModeValues.Roman) ||   // full-width katakana, roman input
			mode == (ImeConversionModeValues.Native | ImeConversionModeValues.Katakana | ImeConversionModeValues.Roman) ||                                      // half-width katakana, roman input
			mode == (ImeConversionModeValues.Native | ImeConversionModeValues.FullShape | ImeConversionModeValues.Roman) ||                                     // full-width hiragana, roman input
			mode == (ImeConversionModeValues.Alphanumeric | ImeConversionModeValues.FullShape | ImeConversionModeValues.Roman))                                 // full-width alphanumeric, roman input
		{
			mode &= ~ImeConversionModeValues.Roman;
		}
		return mode;
	}

	/// <summary>
	/// handledEventsToo is true, so the tracking handlers still run when the element or its editor
	/// marks composition events handled. Only the first matching element kind gets handlers.
	/// </summary>
	private static void AddCompositionHandlers(DependencyObject s)
	{
		UIElement? frameworkElement = s as UIElement;
		if (frameworkElement != null)
		{
			frameworkElement.AddHandler(System.Windows.Input.TextCompositionManager.TextInputStartEvent, new TextCompositionEventHandler(frameworkElement_TextInputStart), true);
			frameworkElement.AddHandler(System.Windows.Input.TextCompositionManager.TextInputUpdateEvent, new TextCompositionEventHandler(frameworkElement_TextInputUpdate), true);
			frameworkElement.AddHandler(System.Windows.Input.TextCompositionManager.TextInputEvent, new TextCompositionEventHandler(frameworkElement_TextInput), true);
		}
		else
		{
			ContentElement? contentElement = s as ContentElement;
			if (contentElement != null)
			{
				contentElement.AddHandler(System.Windows.Input.TextCompositionManager.TextInputStartEvent, new TextCompositionEventHandler(frameworkElement_TextInputStart), true);
				contentElement.AddHandler(System.Windows.Input.TextCompositionManager.TextInputUpdateEvent, new TextCompositionEventHandler(frameworkElement_TextInputUpdate), true);
				contentElement.AddHandler(System.Windows.Input.TextCompositionManager.TextInputEvent, new TextCompositionEventHandler(frameworkElement_TextInput), true);
			}
			else
			{
				UIElement3D? element3d = s as UIElement3D;
				if (element3d != null)
				{
					element3d.AddHandler(System.Windows.Input.TextCompositionManager.TextInputStartEvent, new TextCompositionEventHandler(frameworkElement_TextInputStart), true);
					element3d.AddHandler(System.Windows.Input.TextCompositionManager.TextInputUpdateEvent, new TextCompositionEventHandler(frameworkElement_TextInputUpdate), true);
					element3d.AddHandler(System.Windows.Input.TextCompositionManager.TextInputEvent, new TextCompositionEventHandler(frameworkElement_TextInput), true);
				}
			}
		}
	}

	/// <summary>
	/// Removes the handlers by matching delegates. An element of another kind is left untouched.
	/// </summary>
	private static void RemoveCompositionHandlers(DependencyObject s)
	{
		UIElement? frameworkElement = s as UIElement;
		if (frameworkElement != null)
		{
			frameworkElement.RemoveHandler(System.Windows.Input.TextCompositionManager.TextInputStartEvent, new TextCompositionEventHandler(frameworkElement_TextInputStart));
			frameworkElement.RemoveHandler(System.Windows.Input.TextCompositionManager.TextInputUpdateEvent, new TextCompositionEventHandler(frameworkElement_TextInputUpdate));
			frameworkElement.RemoveHandler(System.Windows.Input.TextCompositionManager.TextInputEvent, new TextCompositionEventHandler(frameworkElement_TextInput));
		}
		else
		{
			ContentElement? contentElement = s as ContentElement;
			if (contentElement != null)
			{
				contentElement.RemoveHandler(System.Windows.Input.TextCompositionManager.TextInputStartEvent, new TextCompositionEventHandler(frameworkElement_TextInputStart));
				contentElement.RemoveHandler(System.Windows.Input.TextCompositionManager.TextInputUpdateEvent, new TextCompositionEventHandler(frameworkElement_TextInputUpdate));
				contentElement.RemoveHandler(System.Windows.Input.TextCompositionManager.TextInputEvent, new TextCompositionEventHandler(frameworkElement_TextInput));
			}
			else
			{
				UIElement3D? element3d = s as UIElement3D;
				if (element3d != null)
				{
					element3d.RemoveHandler(System.Windows.Input.TextCompositionManager.TextInputStartEvent, new TextCompositionEventHandler(frameworkElement_TextInputStart));
					element3d.RemoveHandler(System.Windows.Input.TextCompositionManager.TextInputUpdateEvent, new TextCompositionEventHandler(frameworkElement_TextInputUpdate));
					element3d.RemoveHandler(System.Windows.Input.TextCompositionManager.TextInputEvent, new TextCompositionEventHandler(frameworkElement_TextInput));
				}
			}
		}
	}

	/// <summary>
	/// Only a FrameworkTextComposition starts tracking. It resets the accumulators, records the
	/// first composition snapshot, and captures the editor text for the later comparison at commit.
	/// </summary>
	private static void frameworkElement_TextInputStart(object sender, TextCompositionEventArgs e)
	{
		var textComposition = e.TextComposition as FrameworkTextComposition;
		if (textComposition != null)
		{
			_compositionStarted = true;
			_kana = string.Empty;
			_confirmedReading = string.Empty;

			// save first composition status
			_compositionString = textComposition.CompositionText;
			_compositionOffset = textComposition.CompositionOffset;
			_compositionLength = textComposition.CompositionLength;
			_conversionOccurred = false;
			_editorText = GetEditorText(sender);
		}
	}

	/// <summary>
	/// An update does nothing unless a composition started, the IME dictionary is usable, the
	/// composition is a FrameworkTextComposition, and its text is non-empty and differs from _kana.
	/// </summary>
	private static void frameworkElement_TextInputUpdate(object sender, TextCompositionEventArgs e)
	{
		if (!_compositionStarted)
			return;

		var sourceUIElement = sender as DependencyObject;
		if (!IsInputMethodInDictionaryAvailable(sourceUIElement))
		{
			return;
		}

		var textComposition = e.TextComposition as FrameworkTextComposition;
		if (textComposition == null)
			return;

		// ignore 次候補を選択
		if (string.IsNullOrEmpty(textComposition.CompositionText) ||
			_kana == textComposition.CompositionText)
			return;

		// An offset that moves right means the leading part of the text was converted. For
		// example, previous text of 6 characters at offset 0 and a new offset of 4 take the first
		// 4 previous characters. If they pass as a reading they are added to _confirmedReading;
		// otherwise the last valid _kana is added instead.
		if (textComposition.CompositionOffset > _compositionOffset)
		{
			if (!_conversionOccurred)
			{
				string converted = _compositionString.Substring(0, textComposition.CompositionOffset - _compositionOffset);
				if (!IsValidReadingString(converted))
				{
					_confirmedReading += _kana;
				}
				else
				{
					_confirmedReading += converted;
				}
				_kana = string.Empty;
				_conversionOccurred = true;
			}
		}
		else if (_conversionOccurred)
		{
			_conversionOccurred = false;
		}

		// The snapshot is updated on every update that gets this far, but _kana changes only when
		// the new text is a valid reading, so converted text never replaces the last reading.
		_compositionString = textComposition.CompositionText;
		_compositionOffset = textComposition.CompositionOffset;
		_compositionLength = textComposition.CompositionLength;

		if (!IsValidReadingString(textComposition.CompositionText))
			return;

		_kana = textComposition.CompositionText;
	}

	/// <summary>
	/// Runs on commit and also when text input arrives without a tracked start; in that case only
	/// _kana is cleared. Otherwise the reading is the confirmed segments plus the last _kana, and
	/// all accumulators are cleared before anything can return.
	/// </summary>
	private static void frameworkElement_TextInput(object sender, TextCompositionEventArgs e)
	{
		_conversionOccurred = false;

		if (!_compositionStarted)
		{
			_kana = string.Empty;
			return;
		}

		_compositionStarted = false;

		string rs = _confirmedReading + _kana;
		_confirmedReading = string.Empty;
		_kana = string.Empty;

		// When the sender is not a DependencyObject, GetEditor gets null and returns null, which
		// ends the handler here.
		var editor = GetEditor(sender as DependencyObject);
		if (editor == null)
		{
			return;
		}

		// When the committed text or the collected reading is empty, a reading is taken from the
		// last composition string instead. This happens only if that string exists, the feature
		// gate allows it, the checked window is visible, and the editor text changed since the
		// start.
		if (String.IsNullOrEmpty(e.TextComposition.Text)
			|| string.IsNullOrEmpty(rs))
		{
			if (string.IsNullOrEmpty(_compositionString))
			{
				return;
			}

			if (!FeatureGate.IsImeRegisterWordDlgVisible())
			{
				return;
			}

			if (!IsTextBoxChangeReadingString())
			{
				return;
			}

			string s = GetEditorText(sender);
			if (String.CompareOrdinal(_editorText, s) == 0)
			{
				return;
			}


			string[] resultStrings = QueryResultStrings(_compositionString);
			if (resultStrings.Length == 0)
			{
				return;
			}

			// Takes the first result that starts with rs, ignoring case, or else the first result.
			// An empty rs matches every string, so the first result is chosen.
			bool found = false;
			foreach (string resultString in resultStrings)
			{
				if (resultString.StartsWith(rs, StringComparison.OrdinalIgnoreCase))
				{
					found = true;
					rs = resultString;
					break;
				}
			}
			if (!found)
			{
				rs = resultStrings[0];
			}
		}

		// Conversion uses the kana mode of the resolved editor, not of the sender.
		KanaMode kanaMode = GetReadingStringKanaMode(editor);
		rs = ConvertKana(rs, kanaMode);

		// In Append mode the converted reading is added to the existing value; for example, "AB"
		// plus "CD" gives "ABCD". A null existing value concatenates as empty.
		if (GetReadingStringOutputMode(editor) == ReadingStringOutputMode.Append)
			rs = GetReadingString(editor) + rs;

		SetReadingString(editor, rs);

		// The event is raised with the same final string that was just stored in ReadingString.
		ResultStringEventArgs rsea = new ResultStringEventArgs(rs);
		EditorEventRouter.RaiseEvent(editor, rsea);
	}

	[System.Security.SecurityCritical]
	[System.Security.SecuritySafeCritical]
	private static bool IsTextBoxChangeReadingString()
	{
		// Looks up a top-level window by class name and returns true only if the handle is
		// non-zero, is still a window and is visible.
		IntPtr hwnd = GetTipWindow();
		if (hwnd == IntPtr.Zero)
		{
			return false;
		}
		return
			WindowNative.IsWindow(hwnd) &&
			WindowNative.IsWindowVisible(hwnd);
	}

	[System.Security.SecurityCritical]
	private static IntPtr GetTipWindow()
	{
		return WindowNative.FindWindow("IPTip_Main_Window", String.Empty);
	}

	[System.Security.SecurityCritical]
	[System.Security.SecuritySafeCritical]
	private static string[] QueryResultStrings(string readingString)
	{
		return GetResultStrings(readingString);
	}

	/// <summary>
	/// Returns empty when the feature gate reports the IME as unavailable. Start and commit both
	/// call this, so their comparison stays consistent.
	/// </summary>
	private static string GetEditorText(object editor)
	{
		if (FeatureGate.IsImeAvailable())
		{
			return GetEditorText2(editor);
		}
		return String.Empty;
	}

	[System.Security.SecurityCritical]
	[System.Security.SecuritySafeCritical]
	private static string GetEditorText2(object editor)
	{
		// Reads a Text property, public or not, from the sender's runtime type by reflection. A
		// missing property or a null value gives an empty string.
		System.Reflection.PropertyInfo? pi = editor.GetType().GetProperty("Text", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic);
		if (pi != null)
		{
			object? o = pi.GetValue(editor, null);
			if (o == null)
			{
				return String.Empty;
			}
			return o.ToString() ?? "";
		}
		return String.Empty;
	}
}
