// The app's state is static, so the tests run one at a time, each on a new stand-in phone.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace QuateVio.Tests;

public abstract class PhoneTest
{
    protected static readonly string Gold = Colors.Gold.ToArgbHex(true), Clear = Colors.Transparent.ToArgbHex(true);

    protected PhoneTest() => Phone.Start();

    protected static void Run(params string[] lines)
    {
        foreach (var line in lines)
        {
            Phone.Run(line);
        }
    }

    protected static string Look(string name)
    {
        Phone.Run("look " + name);
        return Shown().Last();
    }

    protected static List<string> Shown()
    {
        lock (Phone.Lines)
        {
            return Phone.Lines.ToList();
        }
    }

    /// <summary>Records the background colours the control takes from now on.</summary>
    protected static List<string> Colours(string name)
    {
        var colours = new List<string>();
        var control = (VisualElement)Phone.Find(name)!;
        control.PropertyChanged += (s, e) =>
        {
            if (e.PropertyName == nameof(VisualElement.BackgroundColor))
            {
                colours.Add(control.BackgroundColor.ToArgbHex(true));
            }
        };
        return colours;
    }
}
