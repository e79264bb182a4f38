/*
 * Lists the supported host DAWs, with Unknown as the zero default.
 */
namespace IxleNor.Core.Daw;

public enum DawType
{
    Unknown = 0,
    AbletonLive = 1,
    Cubase = 2,
    LogicPro = 3,
    Bitwig = 4,
}
