// Stand-in for the macOS PrintCore binding: the print session and settings objects a print info
// hands out; they hold nothing, as there is no printing system.
using Foundation;

namespace PrintCore
{
    public class PMPrintSession : NSObject
    {
    }

    public class PMPrintSettings : NSObject
    {
    }
}
