/// <summary>
/// Holds two integers that are set once by the constructor and are read-only from outside, because
/// both setters are private.
/// </summary>
struct Dimensions
{
	private int _firstValue;

	private int _secondValue;

	public int FirstValue
	{
		readonly get
		{
			return _firstValue;
		}
		private set
		{
			_firstValue = value;
		}
	}

	public int SecondValue
	{
		readonly get
		{
			return _secondValue;
		}
		private set
		{
			_secondValue = value;
		}
	}

	public Dimensions(int firstValue, int secondValue)
	{
		this = default(Dimensions);
		FirstValue = firstValue;
		SecondValue = secondValue;
	}
}
