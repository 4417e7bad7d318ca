// The phone's part: starts the app on the stand-in phone at its main page, then carries out the
// user's commands from the console, one a line, printing the screen after each.
using System;
using WindowsPhone;
using zaltania.MusicController;

var phone = new Phone();
try
{
    phone.Start(new App(), "/MainPage.xaml");
    Console.WriteLine(phone.Screen());
    string line;
    while (phone.Running && (line = Phone.Input.ReadLine()) != null && line.Trim() != "quit")
    {
        string[] words = line.Trim().Split(' ');
        try
        {
            switch (words[0])
            {
                case "tap": phone.Tap(string.Join(" ", words[1..])); break;
                case "type": phone.Type(words[1], string.Join(" ", words[2..])); break;
                case "swipe": phone.Swipe(int.Parse(words[1])); break;
                case "select": phone.Select(words[1], int.Parse(words[2])); break;
                case "hold": phone.Hold(words[1], int.Parse(words[2]), string.Join(" ", words[3..])); break;
                case "back": phone.Back(); break;
                default:
                    Console.WriteLine("commands: tap <text> | type <name> <text> | swipe <n> | select <list> <row> | hold <list> <row> <header> | back | quit");
                    continue;
            }
        }
        catch (Exception ex) when (phone.Running && (ex is ArgumentException || ex is IndexOutOfRangeException || ex is FormatException))
        {
            Console.WriteLine(ex.Message);
            continue;
        }
        if (phone.Running)
            Console.WriteLine(phone.Screen());
    }
}
catch (Exception ex)
{
    Console.WriteLine("The app ended: " + ex);
}
