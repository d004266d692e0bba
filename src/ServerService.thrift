// The calls a RIP unit makes on the RR server.
namespace netstd RR.ThriftInterface

include "ClientService.thrift"

service ServerService {
  void RegisterClient(1: ClientService.ClientInformation ci),
  void RuInstallationStarted(1: string ruIdent),
  void RegisterDripiSession(1: string bmmRipUnitId, 2: string sessionId),
  void RegisterTbsiSession(1: string bmmRipUnitId, 2: string sessionId)
}
