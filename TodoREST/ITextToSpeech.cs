/*
 * Contract for speaking a given text aloud.
 */
using Xamarin.Forms;
using TodoREST;

namespace TodoREST
{
    public interface ITextToSpeech
    {
        void Speak(string text);
    }
}
