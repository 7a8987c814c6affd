/// <summary>
/// Rounds to hundredths and treats negatives as zero; 75.456 s gives 7546 hundredths, shown as
/// 1:15.46.
/// </summary>
public static class TimeFormatter
{
    // m:ss.hh
    public static string FormatSeconds(float seconds)
    {
        int hundredths = (int)System.Math.Round(System.Math.Max(0.0, seconds) * 100.0);
        return string.Format("{0}:{1:00}.{2:00}", hundredths / 6000, hundredths / 100 % 60, hundredths % 100);
    }
}
