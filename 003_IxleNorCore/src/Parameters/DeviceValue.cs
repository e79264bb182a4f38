using System.Globalization;
using System.Text.RegularExpressions;

namespace IxleNor.Core.Parameters;

public partial class DeviceValue
{
    public float MinValue { get; set; } = 0;
    public float MaxValue { get; set; } = 1;
    public float CurrentValue { get; set; } = 0;
    public string ValueString { get; set; } = "";

    public ushort SteppedValue { get; set; } = 0;

    public bool Enabled { get; set; } = true;
    
    public bool ShouldUpdateOnDevice { get; set; } = false;
    
    public bool GetBooleanValue()
    {
        return CurrentValue > 0;
    }
    
    public void FlipBooleanValue()
    {
        CurrentValue = CurrentValue > 0 ? 0 : 1;
    }

    public void CalculateSteppedValue(ushort steps)
    {
        // Maps the value onto 0..steps and rounds down. For example, range 0..1, value 0.57 and 10
        // steps give 5. A value equal to MaxValue gives steps itself.
        var numericOrderValue =
            (ushort)Math.Floor((CurrentValue - MinValue) / (MaxValue - MinValue) * steps);

        if (numericOrderValue != SteppedValue)
        {
            SteppedValue = numericOrderValue;
            ShouldUpdateOnDevice = true;
        }
        else
        {
            // The update flag lasts for one calculation only. A later call that finds the same
            // step clears it, so a change is reported to the device once.
            if (ShouldUpdateOnDevice)
            {
                ShouldUpdateOnDevice = false;
            }
        }
    }
    
    public void CalculateValue(ushort steps, float quantizedValueOffset = 0)
    {
        // Zero steps are treated as one so the division below stays finite.
        if (steps == 0)
        {
            steps = 1;
        }
        
        // This is the reverse of CalculateSteppedValue. For example, step 5 of 10 on range 0..1
        // gives 0.5, plus the offset.
        CurrentValue = (SteppedValue / (float)steps) * (MaxValue - MinValue) + MinValue + quantizedValueOffset;
    }
    
    public int GetPercentage()
    {
        // Calculate the actual percentage value
        int percentage = (int)((CurrentValue - MinValue) / (MaxValue - MinValue) * 100.0f);
        return percentage;
    }

    /// <summary>
    /// Group 1 needs at least one digit after an optional dot. Group 2 keeps the rest as it is, so
    /// "12.345 MHz" formats to "12.35 MHz".
    /// </summary>
    [GeneratedRegex(@"^([+-]?[0-9]*\.?[0-9]+)(.*)$", RegexOptions.Compiled)]
    private static partial Regex NumericValueWithUnitRegex();

    /// <summary>
    /// Get the value string properly formatted by rounding to specified decimal places (dot decimal separator)
    /// </summary>
    /// <param name="decimalPlaces">Number of decimal places to round to (default: 2)</param>
    /// <returns>Formatted value string with rounded numeric values</returns>
    public string GetFormattedValue(int decimalPlaces = 2)
    {
        try
        {
            if (string.IsNullOrEmpty(ValueString))
            {
                return ValueString;
            }
            
            string lStr = ValueString.Trim();
            
            // Pattern to match decimal numbers with optional unit suffix (e.g., MHz, RPM, °C, %)
            var lMatch = NumericValueWithUnitRegex().Match(lStr);
            
            if (lMatch.Success)
            {
                string lValuePart = lMatch.Groups[1].Value;
                string lUnitPart = lMatch.Groups[2].Value;
                
                if (float.TryParse(lValuePart, 
                    NumberStyles.Float, 
                    CultureInfo.InvariantCulture,
                    out float lValue))
                {
                    // Round to specified decimal places and format with dot
                    string formattedValue = lValue.ToString($"F{decimalPlaces}", CultureInfo.InvariantCulture);
                    
                    // Remove trailing zeros
                    if (formattedValue.Contains('.'))
                    {
                        // Trims "2.50" to "2.5" and "3.00" to "3". This runs only when there is a
                        // dot, so "100" keeps its zeros.
                        formattedValue = formattedValue.TrimEnd('0').TrimEnd('.');
                    }
                    
                    // Combine with unit if present
                    if (!string.IsNullOrWhiteSpace(lUnitPart))
                    {
                        return formattedValue + lUnitPart;
                    }
                    
                    return formattedValue;
                }
            }
            
            // Return original if parsing fails
            return ValueString;
        }
        catch (Exception)
        {
            return ValueString;
        }
    }
}
