// Stand-in for the phone platform, not the real platform: there is no phone and no Xamarin.Forms
// platform here, so this start program plays the phone head's part and writes the screen to the console.

namespace TodoREST.Phone
{
    public static class Program
    {
        // What the Android head does: Forms.Init, then LoadApplication(new App()); then the
        // user's taps and typing, read from standard input.
        public static void Main()
        {
            Phone.Install();
            var app = new TodoREST.App();
            Phone.Start(app);
            Phone.RunInput(System.Console.In);
        }
    }
}
