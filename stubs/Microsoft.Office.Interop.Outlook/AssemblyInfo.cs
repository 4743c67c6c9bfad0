// Stand-in for the Outlook object model (Microsoft.Office.Interop.Outlook): the Redemption stand-in
// (Interop.Redemption) works over the same in-memory store, so it may see the store's internals.
using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("Interop.Redemption")]
