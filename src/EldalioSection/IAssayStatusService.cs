/*
 * Service contract for AssayStatus and its view model, no added members.
 */
using ClientModel.EldalioSection;
using Model.EldalioSection;

namespace ClientService.EldalioSection;

public interface IAssayStatusService : IBaseBusinessService<AssayStatus, AssayStatusViewModel> { }
