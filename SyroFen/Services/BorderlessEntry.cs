/*
 * An Entry subclass adding no behaviour; the constructor is empty.
 */
using Xamarin.Forms;

namespace SyroFen.Services
{
    public class BorderlessEntry : Xamarin.Forms.Entry
    {
        public BorderlessEntry()
        {
        }
    }
}
