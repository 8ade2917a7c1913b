/*
 * Loads contacts asynchronously as a list of ElroniaContact objects.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Elronia.Models;

namespace Elronia.Interfaces
{
    public interface IGetContactList
    {
        Task<List<ElroniaContact>> GetContacts();
    }
}
