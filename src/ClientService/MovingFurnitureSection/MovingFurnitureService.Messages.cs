/*
 * Sends text messages about moving-furniture orders through one of two messaging providers, chosen
 * by the client's post configuration. It also holds small helpers for item pricing and file URLs.
 * SendPDFWorker loads one order with its customer and workers, renders a PDF for each worker
 * through Print, fills a message template, and sends the message with the PDF attached.
 * FeedbackMessage sends a plain template to the customer of each finished order on a given date.
 * Both methods clean up mobile numbers the same way, log each provider response through
 * RequestLog, and turn any exception into a LogError call and a false result.
 */
using ClientModel.MovingFurnitureSection;
using Core.Enum.Table;
using Core.Model.ClientSection;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Query;
using Mongo.RequestLog;
using Newtonsoft.Json;
using System.Globalization;
using System.Net.Http;
using Post.AllSys;
using Post.SMMControl;

namespace ClientService.MovingFurnitureSection;

public partial class MovingFurnitureService : BaseBusinessService<Model.MovingFurnitureSection.MovingFurniture, MovingFurnitureViewModel>, IMovingFurnitureService
{
    /// <summary>
    /// Returns true once every worker has been handled, including workers skipped for a bad number.
    /// It returns false on an unknown provider, a null response or an exception, and messages
    /// already sent to earlier workers are not undone.
    /// </summary>
    public async Task<bool> SendPDFWorker(int id, string scheme, string host, int clientId, string clientUserId)
    {
        try
        {
            // The ClientId filter means an id that belongs to another client throws here, and the
            // catch block below handles it.
            var data = await db.MovingFurnitures.Include(s => s.Customer).Include(s => s.MovingFurnitureWorker).ThenInclude(mfw => mfw.Worker).FirstOrDefaultAsync(s => s.ClientId == clientId && s.MovingFurnitureId == id) ?? throw new Exception("MovingFurniture Not Found");
            var config = await ClientConfig<Core.Model.ClientSection.ClientConfiguration.PostConfig>(clientId, ClientConfigurationTypeEnum.Post);

            foreach (var item in data.MovingFurnitureWorker)
            {
                var w = item.Worker;
                string? mobile = w.Mobile;
                // Numbers that are empty or shorter than 10 characters are skipped without being
                // logged.
                if (string.IsNullOrEmpty(mobile) || mobile.Length < 10)
                    continue;

                // For example, "01012345678" becomes "+201012345678" and then "201012345678". A
                // number that already starts with "+2" only loses the plus sign.
                if (!mobile.StartsWith("+2"))
                {
                    mobile = "+2" + mobile;
                }
                mobile = mobile.Replace("+", "");

                // Print runs once per worker, so each worker's message uses the file path returned
                // in that iteration.
                var filePath = await Print(clientId, id, clientUserId);
                CultureInfo cultureInfo = new CultureInfo("ar-EG");
                // Placeholders: {1} is the worker name, {2} is the request date as a long date in
                // ar-EG culture, {5} is the customer name and {6} is the customer mobile. {3} and
                // {4} are filled below and become empty when their value is missing.
                var message = config.MovingFurnitureWorkerMessage.Replace("{1}", w.Name).Replace("{2}", data.RequestDate.ToString("dddd, dd MMMM yyyy", new CultureInfo("ar-EG"))).Replace("{5}", data.Customer.Name).Replace("{6}", data.Customer.Mobile);
                message = data.ExecuteDate == null ? message.Replace("{3}", "") : message.Replace("{3}", ((DateTime)data.ExecuteDate).ToString("dddd, dd MMMM yyyy", new CultureInfo("ar-EG")));
                // StartTime must be a 24-hour "HH:mm" string. For example, "14:30" is rendered as
                // 02:30 with the ar-EG PM designator. Any other format makes ParseExact throw, and
                // the catch block handles it.
                message = string.IsNullOrEmpty(data.StartTime) ? message.Replace("{4}", "") : message.Replace("{4}", (DateTime.ParseExact(data.StartTime, "HH:mm", CultureInfo.InvariantCulture)).ToString("hh:mm tt", cultureInfo));

                string? attachment;
                HttpResponseMessage result;
                string type;
                switch (config.ConfirmMessageBy)
                {
                    case PostTypeEnum.AllSys:
                        // AllSys receives the PDF bytes as base64 together with the file name
                        // after the last backslash. SMMControl receives a public URL instead.
                        attachment = Convert.ToBase64String(File.ReadAllBytes(filePath));
                        result = await AllSysInterceptor.SendMessage(config.AllSysApiKey!, mobile, message, filePath.Split('\\').Last(), attachment);
                        type = HttpClientRequestLogTypeEnum.AllSys;
                        break;
                    case PostTypeEnum.SMMControl:
                        attachment = GetFileUrl(filePath);
                        result = await SMMControlInterceptor.SendMessage(mobile, message, attachment, config.SMMControlInstanceId, config.SMMControlAccessToken);
                        type = HttpClientRequestLogTypeEnum.SMMControl;
                        break;
                    default:
                        return false;
                }

                // A null response stops the whole loop, so any remaining workers get no message.
                if (result == null)
                {
                    return false;
                }

                var responseContents = await result.Content.ReadAsStringAsync();
                // The logged request body holds only the order id and the cleaned-up mobile
                // number, not the message text.
                await RequestLog(clientId, clientUserId, type, result, JsonConvert.SerializeObject(new { Id = id, Mobile = mobile }), responseContents);
            }
            return true;
        }
        catch (Exception e)
        {
            await LogError(e, GetType().Name + "/SendPDFWorker", clientId, clientUserId, id);
            return false;
        }
    }
    public async Task<bool> FeedbackMessage(DateTime executeDate, int clientId, string clientUserId)
    {
        try
        {
            // ExecuteDate is matched exactly, so the time part must be equal too. Status is
            // compared through its Value string.
            var dataList = await db.MovingFurnitures.Include(s => s.Customer).Where(s => s.ClientId == clientId && s.ExecuteDate == executeDate && s.MovingFurnitureStatus.Value == "Done").ToListAsync();
            var config = await ClientConfig<Core.Model.ClientSection.ClientConfiguration.PostConfig>(clientId, ClientConfigurationTypeEnum.Post);

            foreach (var data in dataList)
            {
                var mobile = data.Customer.Mobile;
                if (string.IsNullOrEmpty(mobile) || mobile.Length < 10)
                {
                    continue;
                }

                if (!mobile.StartsWith("+2"))
                {
                    mobile = "+2" + mobile;
                }
                mobile = mobile.Replace("+", "");

                // Only {1} is filled, with the customer name.
                var message = config.MovingFurnitureFeedBackClientMessage.Replace("{1}", data.Customer.Name);

                HttpResponseMessage result;
                string type;
                switch (config.ConfirmMessageBy)
                {
                    case PostTypeEnum.AllSys:
                        // No file name or attachment is sent, so this is text only.
                        result = await AllSysInterceptor.SendMessage(config.AllSysApiKey!, mobile, message, null, null);
                        type = HttpClientRequestLogTypeEnum.AllSys;
                        break;
                    case PostTypeEnum.SMMControl:
                        result = await SMMControlInterceptor.SendMessage(mobile, message, config.SMMControlInstanceId, config.SMMControlAccessToken);
                        type = HttpClientRequestLogTypeEnum.SMMControl;
                        break;
                    default:
                        return false;
                }

                if (result == null)
                {
                    return false;
                }

                var responseContents = await result.Content.ReadAsStringAsync();
                await RequestLog(clientId, clientUserId, type, result, JsonConvert.SerializeObject(new { Id = data.MovingFurnitureId, Mobile = mobile }), responseContents);
            }
            return true;
        }
        catch (Exception e)
        {
            await LogError(e, GetType().Name + "/FeedbackMessage", clientId, clientUserId, null);
            return false;
        }
    }
    /// <summary>
    /// Changes the item in place so its discount amount and percentage agree. For example, price
    /// 200 with 10 percent gives a discount of 20, and a count of 3 gives 3 × 180 = 540. Otherwise
    /// the percentage is derived from the discount: a discount of 50 on 200 gives 25. With
    /// ItemPrice 0, the float division yields NaN or infinity instead of throwing.
    /// </summary>
    private static float CalculateItemTotal(MovingFurnitureItemViewModel item)
    {
        // Calculate Percentage
        if (item.IsPercentage && item.ItemDiscountPercentage != null)
        {
            item.ItemDiscount = ((float)item.ItemDiscountPercentage) * item.ItemPrice / 100;
        }
        else
        {
            item.ItemDiscountPercentage = (item.ItemDiscount * 100) / item.ItemPrice;
        }

        return item.Count * (item.ItemPrice - item.ItemDiscount);
    }
    /// <summary>
    /// Takes the first price-list row whose Floor, FloorTo, FurnitureTypeId and MovingType all
    /// match the item. When no row matches, the result is 0.
    /// </summary>
    private float GetItemPrice(Model.MovingFurnitureSection.MovingFurniturePriceList priceList, MovingFurnitureItemViewModel item)
    {
        var match = priceList.MovingFurniturePriceListItem.Where(s =>
            s.Floor == item.Floor
            && s.FloorTo == item.FloorTo
            && s.FurnitureTypeId == item.FurnitureTypeId
            && s.MovingType == item.MovingType
        ).FirstOrDefault();

        return match?.ItemPrice ?? 0;
    }
    private string GetFileUrl(string physicalFilePath)
    {
        var httpContext = _httpContextAccessor.HttpContext
            ?? throw new InvalidOperationException("HttpContext is not available.");

        string baseUrl = $"{httpContext.Request.Scheme}://{httpContext.Request.Host}";

        var wwwrootPath = Path.Combine(Directory.GetCurrentDirectory(), "wwwroot");

        var relativePath = physicalFilePath
            .Replace(wwwrootPath, "")
            .Replace("\\", "/");

        if (!relativePath.StartsWith("/"))
            relativePath = "/" + relativePath;

        return baseUrl + relativePath;
    }
}
