/*
 * Converts skirmish settings to and from a 12-character key code, and also formats them as display
 * text and supplies default values. Each character stands for 5 bits, its position in the
 * alphabet, so a code holds 60 bits, of which the fields use 58. ToKeyCode writes the fields
 * most-significant-bit first through SetBits, and FromKeyCode reads them back in the same order
 * and widths through GetValue. If either side changes a width or the order, every later field
 * shifts.
 */
using System;
using System.Collections;
using System.Linq;
using System.Text;
using UnityEngine;

public class SkirmishData
{
	/// <summary>
	/// The alphabet has 32 characters, so every 5-bit value from 0 to 31 maps to exactly one
	/// character.
	/// </summary>
	public const string alphaNumericChars = "0123456789abcdefghkmnpqrstuvwxyz";

	private const int bitsPerChar = 5;
	
	private const int charsPerKeyCode = 12;

	public int mapSeed;
	public VictoryType victoryType;
	public TurnCount turnCount;
	public TerrainType terrainType;
	public WeatherType weather;
	public StartingHeartsAndMinds startingHeartsAndMinds;
	public StartingPoliticalPoints startingPoliticalPoints;
	public ToggleType politicalDefeat;
	public ToggleType elections;
	public ToggleType newspaper;

	public SkirmishData()
	{ }

	public SkirmishData(string keyCode)
	{
		FromKeyCode(keyCode);
	}

	public bool FromKeyCode(string keyCode)
	{
		// The array starts all false, so a code shorter than 12 characters leaves its trailing
		// bits at zero. Those fields then decode as 0, the first member of each enum.
		var bitArray = new BitArray(bitsPerChar * charsPerKeyCode);
		bitArray.SetAll(false);

		// The alphabet is lowercase, so upper-case codes decode the same way.
		keyCode = keyCode.ToLower();

		for(int i = 0; i < charsPerKeyCode; i++)
		{
			if (i >= keyCode.Length)
				break;

			int index = alphaNumericChars.IndexOf(keyCode[i]);

			// restore default
			if (index < 0)
			{
				// No field has been assigned yet at this point. A character outside the alphabet
				// therefore replaces all settings with the defaults, including a new random seed.
				ResetToClassic();
				return false;
			}

			for (int j = 0; j < bitsPerChar; j++)
			{
				// Subtraction binds tighter than the shift, so this is 1 << (4 - j) and bits are
				// read most-significant first. For example, 'd' has index 13 = 01101, which sets
				// bits 0,1,1,0,1.
				var mask = 1 << bitsPerChar - j - 1;
				bitArray[i * bitsPerChar + j] = (index & mask) != 0;
			}
		}

		int bitIndex = 0;

		// Reading 32 bits sets bit 31 through 1 << 31, so negative seeds come back with their sign
		// intact.
		mapSeed = GetValue(bitArray, ref bitIndex, 32);

		// 3 remaining bits for future expansion

		bitIndex += 3;

		// state

		victoryType = (VictoryType) GetValue(bitArray, ref bitIndex, 2);
		turnCount = (TurnCount) GetValue(bitArray, ref bitIndex, 2);

		// Skips the 4 zero padding bits that ToKeyCode writes after the turn count.
		bitIndex += 4;

		terrainType = (TerrainType) GetValue(bitArray, ref bitIndex, 2);
		weather = (WeatherType) GetValue(bitArray, ref bitIndex, 2);
		startingHeartsAndMinds = (StartingHeartsAndMinds) GetValue(bitArray, ref bitIndex, 2);

		bitIndex += 4;

		startingPoliticalPoints = (StartingPoliticalPoints) GetValue(bitArray, ref bitIndex, 2);
		politicalDefeat = (ToggleType) GetValue(bitArray, ref bitIndex, 1);
		elections = (ToggleType) GetValue(bitArray, ref bitIndex, 1);
		newspaper = (ToggleType) GetValue(bitArray, ref bitIndex, 1);

		return true;
	}

	public string ToKeyCode()
	{
		var bitArray = new BitArray(bitsPerChar * charsPerKeyCode);
		bitArray.SetAll(false);

		int bitIndex = 0;

		// Masking bit 31 tests the sign bit, so the whole two's-complement seed is written.
		SetBits(bitArray, ref bitIndex, 32, mapSeed);

		// 3 bits for future expansion

		SetBits(bitArray, ref bitIndex, 3, 0);

		// state

		SetBits(bitArray, ref bitIndex, 2, (int) victoryType);
		SetBits(bitArray, ref bitIndex, 2, (int) turnCount);

		// pad zero
		SetBits(bitArray, ref bitIndex, 4, 0);

		SetBits(bitArray, ref bitIndex, 2, (int) terrainType);
		SetBits(bitArray, ref bitIndex, 2, (int) weather);
		SetBits(bitArray, ref bitIndex, 2, (int) startingHeartsAndMinds);

		// pad zero
		SetBits(bitArray, ref bitIndex, 4, 0);

		SetBits(bitArray, ref bitIndex, 2, (int) startingPoliticalPoints);
		SetBits(bitArray, ref bitIndex, 1, (int) politicalDefeat);
		SetBits(bitArray, ref bitIndex, 1, (int) elections);
		SetBits(bitArray, ref bitIndex, 1, (int) newspaper);
	
		var sb = new StringBuilder(charsPerKeyCode);
		for (int i = 0; i < charsPerKeyCode; i++)
		{
			int index = 0;
			for (int j = 0; j < bitsPerChar; j++)
			{
				var mask = 1 << bitsPerChar - j - 1;
				if (bitArray[i * bitsPerChar + j])
				{
					index |= mask;
				}
			}

			// Regroups each run of five bits, most-significant first, into an alphabet index. This
			// mirrors the decoding loop in FromKeyCode.
			sb.Append(alphaNumericChars[index]);
		}
		return sb.ToString();
	}

	/// <summary>
	/// Writes only the low bitCount bits of value, high bit first, then advances index past them.
	/// Higher bits are dropped: value 5 written with 2 bits becomes 01.
	/// </summary>
	void SetBits(BitArray bitArray, ref int index, int bitCount, int value)
	{
		for (int i = 0; i < bitCount; i++)
		{
			var mask = 1 << bitCount - i - 1;
			bitArray[index + i] = (value & mask) != 0;
		}

		index += bitCount;
	}

	/// <summary>
	/// Inverse of SetBits: rebuilds an int from bitCount bits, high bit first, and advances index
	/// by the same amount.
	/// </summary>
	int GetValue(BitArray bitArray, ref int index, int bitCount)
	{
		int value = 0;

		for (int i = 0; i < bitCount; i++)
		{
			var mask = 1 << bitCount - i - 1;
			if (bitArray[index + i])
			{
				value |= mask;
			}
		}

		index += bitCount;

		return value;
	}

	public string GetTitle()
	{
		return "Skirmish";
	}

	public string GetSubtitle()
	{
		// For example, TurnCount._60 becomes "60 turns".
		return turnCount.ToString().Replace("_", string.Empty) + " turns";
	}

	public string GetDetails()
	{
		var sb = new StringBuilder();

		// The size tags are Unity rich-text markup for the label.
		sb.Append("<size=15>Terrain Type</size> : ");
		sb.Append(terrainType.ToString().ToUpper());
		sb.AppendLine();

		sb.Append("<size=15>Terrain Seed</size> : ");
		sb.Append(mapSeed);
		sb.AppendLine();

		sb.Append("<size=15>Turn Count</size> : ");
		sb.Append(turnCount.ToString().Replace("_", string.Empty).ToUpper());
		sb.AppendLine();

		sb.AppendLine();

		sb.Append("<size=15>Weather</size> : ");
		sb.Append(weather.ToString().ToUpper());
		sb.AppendLine();

		sb.Append("<size=15>Starting Hearts and Minds</size> : ");
		sb.Append(startingHeartsAndMinds.ToString().Replace("_", string.Empty).ToUpper());
		sb.AppendLine();

		sb.Append("<size=15>Starting Political Points</size> : ");
		sb.Append(startingPoliticalPoints.ToString().Replace("_", string.Empty).ToUpper());
		sb.AppendLine();

		sb.Append("<size=15>Political Defeat</size> : ");
		sb.Append(politicalDefeat.ToString().ToUpper());
		sb.AppendLine();

		sb.Append("<size=15>Elections</size> : ");
		sb.Append(elections.ToString().ToUpper());
		sb.AppendLine();

		sb.Append("<size=15>Newspaper Events</size> : ");
		sb.Append(newspaper.ToString().ToUpper());
		sb.AppendLine();

		sb.Append("<size=15>VictoryType</size> : ");
		// Underscores become spaces here, so Number_Of_Turns shows as "NUMBER OF TURNS".
		sb.Append(victoryType.ToString().Replace("_", " ").ToUpper());

		return sb.ToString();
	}

	public void RandomizeMapSeed()
	{
		// Unity's integer Range excludes its upper bound, so int.MaxValue itself is never drawn.
		mapSeed = UnityEngine.Random.Range(int.MinValue, int.MaxValue);
	}

	/// <summary>
	/// These are the defaults that FromKeyCode falls back to when it meets an invalid character.
	/// </summary>
	public void ResetToClassic()
	{
		RandomizeMapSeed();
		terrainType = TerrainType.Mixed;
		victoryType = VictoryType.Number_Of_Turns;
		turnCount = TurnCount._60;
		weather = WeatherType.Mild;
		startingHeartsAndMinds = StartingHeartsAndMinds._50;
		startingPoliticalPoints = StartingPoliticalPoints._10000;
		politicalDefeat = ToggleType.On;
		elections = ToggleType.On;
		newspaper = ToggleType.On;
	}



	public int TurnCountValue
	{
		get
		{
			switch (turnCount)
			{
				case TurnCount._45: return 45;
				case TurnCount._60: return 60;
				case TurnCount._100: return 100;
				// Unlimited is represented as a fixed limit of 1000 turns.
				case TurnCount.Unlimited: return 1000;
				default:
					throw new ArgumentOutOfRangeException();
			}
		}
	}

	public int StartingHeartsAndMindsValue
	{
		get
		{
			switch (startingHeartsAndMinds)
			{
				case StartingHeartsAndMinds._60: return 60;
				case StartingHeartsAndMinds._50: return 50;
				case StartingHeartsAndMinds._40: return 40;
			}

			throw new ArgumentOutOfRangeException();
		}
	}
	
	public int StartingPoliticalPointsValue
	{
		get
		{
			switch (startingPoliticalPoints)
			{
				case StartingPoliticalPoints._15000: return 15000;
				case StartingPoliticalPoints._10000: return 10000;
				case StartingPoliticalPoints._5000: return 5000;
			}

			throw new ArgumentOutOfRangeException();
		}
	}
	
	/// <summary>
	/// Each member's declared position is its value in the key code. Reordering or inserting
	/// members in any of these enums changes what existing codes decode to.
	/// </summary>
	public enum VictoryType
	{
		Hearts_And_Minds,
		Number_Of_Turns
	}

	public enum TurnCount
	{
		_45,
		_60,
		_100,
		Unlimited
	}

	public enum TerrainType
	{
		Plains,
		Mixed,
		Mountainous
	}

	public enum StartingHeartsAndMinds
	{
		_60,
		_50,
		_40
	}

	public enum StartingPoliticalPoints
	{
		_15000,
		_10000,
		_5000
	}

	public enum WeatherType
	{
		None,
		Mild,
		Regular,
		Severe
	}

	public enum ToggleType
	{
		Off,
		On
	}
}
