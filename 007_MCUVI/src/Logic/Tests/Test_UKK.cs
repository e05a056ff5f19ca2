/*
 * Holds one shared instance of a timed test with checkpoints at 500, 1000, 1500 and 2000, each
 * with a time, a heart rate and a reached flag, plus subject data used to compute Index. Setting a
 * Time property stores the value, marks that checkpoint reached and raises TestChanged. Setting
 * Time2000 also recalculates Index unless IsParaControl(false) is true and the MSR interface is
 * not an MSRMCU5. ToPC6String and FromPC6String convert the state to and from a 17-field semicolon
 * string. ResetTest zeroes everything, records the current workout distance as StartDistance, and
 * raises TestChanged.
 */
using System;

namespace MCU_VI.Logic.Tests;

internal class Test_UKK
{
	public enum ResultType
	{
		R500,
		R1000,
		R1500,
		R2000
	}

	public delegate void SetResultDelegate(ResultType type);

	/// <summary>
	/// Guards the lazy creation in GetInstance so that concurrent first calls create only one
	/// instance.
	/// </summary>
	private static object LockObject = new object();

	private static Test_UKK TheInstance = null;

	private bool MyResult500;

	private bool MyResult1000;

	public bool MyResult1500;

	public bool MyResult2000;

	private uint MyTime500;

	private uint MyTime1000;

	private uint MyTime1500;

	private uint MyTime2000;

	public uint HeartRate500;

	public uint HeartRate1000;

	public uint HeartRate1500;

	public uint HeartRate2000;

	/// <summary>
	/// Written by test_ukk_calculate, FromPC6String and ResetTest.
	/// </summary>
	public double Index;

	public MCU_VI.Logic.BaseUnits.DistanceValue StartDistance = new MCU_VI.Logic.BaseUnits.DistanceValue(0f);

	/// <summary>
	/// These defaults feed test_ukk_calculate until a caller replaces them.
	/// </summary>
	public int UKKBodyHeightInCm = 177;

	public double UKKWeightinKg = 3.0;

	public bool UKKIsMale = true;

	public int UKKAge = 32;

	public bool Result500 => MyResult500;

	public bool Result1000 => MyResult1000;

	public bool Result1500 => MyResult1500;

	public bool Result2000 => MyResult2000;

	public uint Time500
	{
		get
		{
			return MyTime500;
		}
		set
		{
			MyTime500 = value;
			MyResult500 = true;
			this.TestChanged?.Invoke(this, new EventArgs());
		}
	}

	public uint Time1000
	{
		get
		{
			return MyTime1000;
		}
		set
		{
			MyTime1000 = value;
			MyResult1000 = true;
			this.TestChanged?.Invoke(this, new EventArgs());
		}
	}

	public uint Time1500
	{
		get
		{
			return MyTime1500;
		}
		set
		{
			MyTime1500 = value;
			MyResult1500 = true;
			this.TestChanged?.Invoke(this, new EventArgs());
		}
	}

	public uint Time2000
	{
		get
		{
			return MyTime2000;
		}
		set
		{
			MyTime2000 = value;
			MyResult2000 = true;
			// Index is calculated before TestChanged fires, so handlers see the new value.
			if (!MCU_VI.Logic.Service.OptionsManagement.GetInstance.IsParaControl(false) || MCU_VI.Logic.Control.MSRInterface.GetInstance is MCU_VI.Logic.Control.MSR.MCU5.MSRMCU5)
			{
				test_ukk_calculate();
			}
			this.TestChanged?.Invoke(this, new EventArgs());
		}
	}

	public event EventHandler TestChanged;

	/// <summary>
	/// The 17 fields are: the four flags, the four times, the same four flags again, Index
	/// formatted with GuiHelper.ifo, then the four heart rates (indices 0 to 16).
	/// </summary>
	public String ToPC6String()
	{
		return (MyResult500 ? "1" : "0")
			+ ";" + (MyResult1000 ? "1" : "0")
			+ ";" + (MyResult1500 ? "1" : "0")
			+ ";" + (MyResult2000 ? "1" : "0")
			+ ";" + MyTime500.ToString()
			+ ";" + MyTime1000.ToString()
			+ ";" + MyTime1500.ToString()
			+ ";" + MyTime2000.ToString()
			+ ";" + (Result500 ? "1" : "0")
			+ ";" + (Result1000 ? "1" : "0")
			+ ";" + (Result1500 ? "1" : "0")
			+ ";" + (Result2000 ? "1" : "0")
			+ ";" + Index.ToString(MCU_VI.GUI.Common.GuiHelper.ifo)
			+ ";" + HeartRate500.ToString()
			+ ";" + HeartRate1000.ToString()
			+ ";" + HeartRate1500.ToString()
			+ ";" + HeartRate2000.ToString();
	}

	/// <summary>
	/// The flags at indices 8 to 11 overwrite those read from 0 to 3. Fewer than 17 fields or a
	/// non-numeric value throws. The method neither recalculates Index nor raises TestChanged.
	/// </summary>
	public void FromPC6String(String s)
	{
		String[] array = s.Split(';');
		MyResult500 = array[0] == "1";
		MyResult1000 = array[1] == "1";
		MyResult1500 = array[2] == "1";
		MyResult2000 = array[3] == "1";
		MyTime500 = uint.Parse(array[4]);
		MyTime1000 = uint.Parse(array[5]);
		MyTime1500 = uint.Parse(array[6]);
		MyTime2000 = uint.Parse(array[7]);
		MyResult500 = array[8] == "1";
		MyResult1000 = array[9] == "1";
		MyResult1500 = array[10] == "1";
		MyResult2000 = array[11] == "1";
		HeartRate500 = uint.Parse(array[13]);
		HeartRate1000 = uint.Parse(array[14]);
		HeartRate1500 = uint.Parse(array[15]);
		HeartRate2000 = uint.Parse(array[16]);
		Index = double.Parse(array[12], MCU_VI.GUI.Common.GuiHelper.ifo);
	}

	private Test_UKK()
	{
	}

	public void ResetTest()
	{
		HeartRate500 = 0u;
		HeartRate1000 = 0u;
		HeartRate1500 = 0u;
		HeartRate2000 = 0u;
		MyTime500 = 0u;
		MyTime1000 = 0u;
		MyTime1500 = 0u;
		MyTime2000 = 0u;
		MyResult500 = false;
		MyResult1000 = false;
		MyResult1500 = false;
		MyResult2000 = false;
		Index = 0.0;
		// Records the current workout distance as the point later distances are measured from.
		StartDistance = MCU_VI.Logic.Control.BasicControl.GetInstance.CurrentWorkoutDistance.Copy();
		this.TestChanged?.Invoke(this, new EventArgs());
	}

	public static Test_UKK GetInstance
	{
		get
		{
			// The instance is only created inside the lock, and every call returns that same
			// instance.
			lock (LockObject)
			{
				if (TheInstance == null)
				{
					TheInstance = new Test_UKK();
				}
			}
			return TheInstance;
		}
	}

	/// <summary>
	/// Unset heart rates count as 0 in the average. The weight term is the BMI, kg over the height
	/// in metres squared. Constants such as 2.5999999046325684 are float values widened to double.
	/// Example, male, 177 cm, 3.0 kg, age 32, average heart rate 120, Time2000 1000: 2.49 + 67.2
	/// + 193.38 = 263.07, and 420 + 6.4 - 263.07 = 163.33.
	/// </summary>
	private void test_ukk_calculate()
	{
		Index = 0.0;
		double num = 0.0;
		num = (double)HeartRate500;
		num += (double)HeartRate1000;
		num += (double)HeartRate1500;
		num += (double)HeartRate2000;
		num /= 4.0;
		// Height in centimetres becomes metres before squaring, e.g. 177 gives 3.1329.
		Index = (float)UKKBodyHeightInCm / 100.0;
		Index *= Index;
		Index = UKKWeightinKg / Index;
		if (UKKIsMale)
		{
			Index *= 2.5999999046325684;
			Index += num * 0.5600000023841858;
			Index += (float)Time2000 * 0.19338f;
			Index = 420f + (float)UKKAge * 0.2f - Index;
		}
		else
		{
			// Female example with the same inputs as the summary: BMI 0.9576 × 1.1 = 1.0533, 120 ×
			// 0.32 = 38.4, 1000 × 0.1417 = 141.7, sum 181.15, then 304 + 12.8 − 181.15 = 135.65.
			Index *= 1.100000023841858;
			Index += num * 0.3199999928474426;
			Index += (float)Time2000 * 0.1417f;
			Index = 304f + (float)UKKAge * 0.4f - Index;
		}
	}
}
