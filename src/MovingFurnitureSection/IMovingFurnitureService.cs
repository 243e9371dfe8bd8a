/*
 * Declares the moving furniture service contract on top of the base business operations for
 * MovingFurniture entities. It adds a light edit, a search, a report export returning a string,
 * two send operations and a feedback call for an execution date. Every added member takes the
 * client id and client user id.
 */
using Core;
using ClientModel.MovingFurnitureSection;
using Microsoft.EntityFrameworkCore;
using Core.Model;
using System.Linq.Expressions;
using MongoDB.Driver;
using Post;
using Mongo;
using AutoMapper;
using MongoDB.Driver.Linq;
using DevExpress.XtraReports.Parameters;
using DevExpress.XtraReports.UI;
using DevExpress.XtraPrinting;
using Microsoft.VisualBasic;
using Newtonsoft.Json;
using System;
using System.Net.Http;
using System.Threading.Tasks;
using ClientModel.ClientSection;
using ClientService.ClientSection;
using Microsoft.EntityFrameworkCore.Internal;
using System.Security.Cryptography.X509Certificates;

namespace ClientService.MovingFurnitureSection
{
    public interface IMovingFurnitureService : IBaseBusinessService<Model.MovingFurnitureSection.MovingFurniture, ClientModel.MovingFurnitureSection.MovingFurnitureViewModel>, IBaseService
    {
        Task<MovingFurnitureViewModel> LightEdit(MovingFurnitureViewModel model, int clientId, string clientUserId);
        Task<string> ExportReport(int id, int clientId, string clientUserId);
        Task<SearchResponseViewModel> Search(MovingFurnitureSearchModel model, int clientId, string clientUserId);
        /// <summary>
        /// SendPDFClient and SendPDFWorker both take the request scheme and host along with the
        /// order id and return a bool.
        /// </summary>
        Task<bool> SendPDFClient(int id, string scheme, string host, int clientId, string clientUserId);
        Task<bool> SendPDFWorker(int id, string scheme, string host, int clientId, string clientUserId);
        Task<bool> FeedbackMessage(DateTime executeDate, int clientId, string clientUserId);

    }
}
