/*
 * Service contract for HandlerUnit and its view model, adding nothing to IBaseBusinessService.
 */
using ClientModel.EldalioSection.HandlerSegment.HandlerSettings;
using Model.EldalioSection.HandlerSegment.HandlerSettings;

namespace ClientService.EldalioSection.HandlerSegment.HandlerSettings;

public interface IHandlerUnitService : IBaseBusinessService<HandlerUnit, HandlerUnitViewModel> { }
