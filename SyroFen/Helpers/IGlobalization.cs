/*
 * Exposes the current culture through a single-method interface.
 */
using System.Globalization;

namespace SyroFen
{
    public interface IGlobalization
    {
        CultureInfo GetCurrentCultureInfo();
    }
}
