/*
 * Declares a lookup whose only member returns every T2 item and takes no client or user scope.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace ClientService;

public interface IBaseSystemLookupService<T1, T2>
{
    Task<List<T2>> GetAll();
}
