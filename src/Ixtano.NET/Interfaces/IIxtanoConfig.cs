/*
 * Declares five read-write string settings; the example program uses MenuUrl as its RestClient
 * base and MenuToken as the Authorization header.
 */
namespace Clients.Ixtano.Interfaces
{
    /// <summary>
    /// Настройки подключения
    /// </summary>
    public interface IIxtanoConfig
    {
        string OrganizationToken { get; set; }

        string OrganizationUrl { get; set; }

        string MenuToken { get; set; }

        string MenuUrl { get; set; }

        string TerminalId { get; set; }
    }
}
