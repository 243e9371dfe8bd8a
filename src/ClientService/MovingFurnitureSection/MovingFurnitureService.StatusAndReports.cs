/*
 * Searches a client's moving-furniture requests, changes single fields or the status of one
 * request, and builds list and invoice reports. Search filters by client, branches and optional
 * criteria, projects each row into a flat anonymous shape and returns one page with a total count.
 * GetReportListAsHtml feeds Search's page to a grid report, while GetReportListAsPdf repeats the
 * same filters with a slimmer projection and a DevExpress layout. UpdateStatus runs side effects
 * for the systemic Confirmed and Completed statuses: notifications for Confirmed, and payment
 * settlement, SMS, notice and branch summary for Completed. Every method catches any exception,
 * logs it through LogError and returns null, so null means either not found or failure.
 */
using Core.Enum;
using Core.Helper;
using Core.Model;
using ClientReport.MovingFurnitureSection;
using DevExpress.XtraPrinting;
using Microsoft.EntityFrameworkCore;

using static ClientReport.MovingFurnitureSection.MovingFurnitureReport;

namespace ClientService.MovingFurnitureSection
{
    public partial class MovingFurnitureService : BaseBusinessService<Model.MovingFurnitureSection.MovingFurniture,
        ClientModel.MovingFurnitureSection.MovingFurnitureViewModel>, IMovingFurnitureService
    {
        #region search

        /// <summary>
        /// Returns one page of matching requests plus the count of all matches. Each optional
        /// filter is skipped when its model field is null or empty. The branch list and the date
        /// bounds on the model are changed in place, so the caller's object is modified.
        /// </summary>
        public async Task<SearchResponseViewModel?> Search(ClientModel.MovingFurnitureSection.MovingFurnitureSearchModel model, int? clientId, int? clientUserId)
        {
            try
            {
                // With no branches given, the search covers all branches of the user; otherwise
                // the supplied list goes through CheckClientUserClientBranch first. Either way the
                // branch filter in the query below uses this list.
                if (model.ClientBranchList == null || model.ClientBranchList.Count == 0)
                {
                    model.ClientBranchList = await GetClientUserBranches(clientUserId);
                }
                else
                {
                    await CheckClientUserClientBranch(model.ClientBranchList, clientUserId);
                }

                #region preparation

                // Stretches the request-date bounds to whole days, so a request made at 18:00 on
                // the DateTo day still passes the <= comparison. The null checks in the query
                // still decide whether a bound applies.
                model.DateFrom = model.DateFrom.ChangeTime(0, 0, 0);
                model.DateTo = model.DateTo.ChangeTime(23, 59, 59);

                // Same whole-day widening for the execution-date bounds.
                model.ExecuteDateFrom = model.ExecuteDateFrom.ChangeTime(0, 0, 0);
                model.ExecuteDateTo = model.ExecuteDateTo.ChangeTime(23, 59, 59);

                #endregion

                // The final Select projects into anonymous types, so EF Core builds its joins from
                // that projection rather than from these Include calls.
                var sources = db.MovingFurnitures
                    .Include(s => s.Customer)
                    .Include(s => s.ClientBranch)
                    .Include(s => s.MovingFurniturePayment)
                    .Include(s => s.MovingFurnitureMachine).ThenInclude(s => s.Machine)
                    .Include(s => s.MovingFurnitureWorker).ThenInclude(s => s.Worker)

                    .Include(s => s.MovingFurnitureShipmentCost).ThenInclude(s => s.ShipmentCost)
                    .Include(s => s.MovingFurnitureAdditionalCost).ThenInclude(s => s.AdditionalCost)

                    .Include(s => s.MovingFurniturePriceList);

                // Rows always belong to clientId. A non-null MachineList keeps a request when any
                // one of its assigned machines is in the list, so an empty non-null list matches
                // nothing. Notes, name and mobile use Contains, which is a substring match. The
                // Notes test checks for null first, so requests without notes are only excluded
                // when a notes filter is set.
                var data = sources.Where(s =>
                        s.ClientId == clientId &&

                        (model.CustomerId == null || s.CustomerId == model.CustomerId) &&
                        (model.Code == null || s.Code == model.Code) &&

                        (string.IsNullOrEmpty(model.Notes) || (!string.IsNullOrEmpty(s.Notes) && s.Notes.Contains(model.Notes))) &&

                        (model.ClientBranchList == null || model.ClientBranchList.Contains(s.ClientBranchId)) &&

                        (model.MachineList == null || s.MovingFurnitureMachine.Any(m => model.MachineList.Contains(m.MachineId))) &&

                        (model.DateFrom == null || s.RequestDate >= model.DateFrom) &&
                        (model.DateTo == null || s.RequestDate <= model.DateTo) &&

                        (model.ExecuteDateFrom == null || s.ExecuteDate >= model.ExecuteDateFrom) &&
                        (model.ExecuteDateTo == null || s.ExecuteDate <= model.ExecuteDateTo) &&

                        (string.IsNullOrEmpty(model.CustomerName) || s.Customer.Name.Contains(model.CustomerName)) &&
                        (string.IsNullOrEmpty(model.CustomerMobile) || s.Customer.Mobile.Contains(model.CustomerMobile))
                    )
                    .Select(s => new
                    {
                        CustomerId = s.CustomerId,
                        CustomerName = s.Customer.Name,
                        CustomerMobile = s.Customer.Mobile,

                        Code = s.Code,
                        RequestDate = s.RequestDate,
                        ExecuteDate = s.ExecuteDate,
                        Notes = s.Notes,
                        MovingFurnitureId = s.MovingFurnitureId,
                        ClientBranchId = s.ClientBranchId,
                        EndTime = s.EndTime,
                        IsPaid = s.IsPaid,
                        StartTime = s.StartTime,

                        Status = new
                        {
                            MovingFurnitureStatusId = s.MovingFurnitureStatusId,
                            Value = s.MovingFurnitureStatus!.Value,
                            Icon = s.MovingFurnitureStatus!.Icon!,
                            Color = s.MovingFurnitureStatus!.Color!
                        },

                        MachineList = s.MovingFurnitureMachine.Select(m => new { m.MachineId, m.Machine.Name, m.Machine.Code }),
                        WorkerList = s.MovingFurnitureWorker.Select(m => new { m.WorkerId, m.Worker.Name, m.Worker.Code }),

                        AdditionalCostList = s.MovingFurnitureAdditionalCost.Select(m => new { m.AdditionalCostId, m.AdditionalCost.Location, m.AdditionalCost.Code, m.AdditionalCost.Cost }),
                        ShipmentCostList = s.MovingFurnitureShipmentCost.Select(m => new { m.ShipmentCostId, m.ShipmentCost.Location, m.ShipmentCost.Code, m.ShipmentCost.Cost }),

                        ClientBranch = s.ClientBranch.Name,

                        Total = s.Total,
                        ShipmentPrice = s.ShipmentPrice,
                        AdditionalPrice = s.AdditionalPrice,
                        Discount = s.Discount,

                        PriceList = new
                        {
                            MovingFurniturePriceListId = s.MovingFurniturePriceListId,
                            Code = s.MovingFurniturePriceList.Code,
                            Notes = s.MovingFurniturePriceList.Notes!
                        },

                        TotalPaid = s.MovingFurniturePayment.Sum(s => s.Paid)
                    })
                    .AsNoTracking();

                // order data by executedate or requestdate
                if ((model.ExecuteDateFrom != null || model.ExecuteDateTo != null))
                {
                    // When an execution bound is set, results read as a schedule: earliest execute
                    // date first, then by StartTime within the same date. Without one, the newest
                    // requests come first.
                    data = data.OrderBy(s => s.ExecuteDate).ThenBy(s => s.StartTime);
                }
                else
                {
                    data = data.OrderByDescending(s => s.RequestDate);
                }

                // The response's Data holds the anonymous projection, which GetReportListAsHtml
                // later casts back to dynamic.
                var response = new SearchResponseViewModel();
                // Counting runs over the full filtered query before paging. For example, 57
                // matches with Skip 20 and Take 20 give Total 57 and rows 21 to 40.
                response.Total = await data.CountAsync();
                response.Data = await data.Skip(model.Skip).Take(model.Take).ToListAsync();
                return response;
            }
            catch (Exception e)
            {
                // The log key is the class name plus the method name, and the possibly modified
                // model is logged as well.
                await LogError(e, GetType().Name + "/" + nameof(Search), clientId, clientUserId, model);
                return null;
            }
        }

        #endregion

        /// <summary>
        /// Sets IsPaid on one request of the client. Returns null when no such request exists, and
        /// true after saving. The entity is loaded with tracking, so changing the property and
        /// calling SaveChangesAsync is enough to persist it.
        /// </summary>
        public async Task<bool?> UpdateIsPaid(int movingFurnitureId, bool isPaid, int? clientId, int? clientUserId)
        {
            try
            {
                var obj = await db.MovingFurnitures.Where(s => s.MovingFurnitureId == movingFurnitureId && s.ClientId == clientId)
                    .FirstOrDefaultAsync();

                if (obj == null)
                {
                    return null;
                }

                obj.IsPaid = isPaid;

                await db.SaveChangesAsync();

                return true;
            }
            catch (Exception e)
            {
                await LogError(e, GetType().Name + "/" + nameof(UpdateIsPaid), clientId, clientUserId, new { movingFurnitureId, isPaid });
                return null;
            }
        }

        /// <summary>
        /// Non-systemic statuses are simply assigned and saved. Statuses flagged IsSystemic take
        /// the else branch, where only the Confirmed and Completed ids trigger work; any other
        /// systemic id does nothing further and still returns true. Returns null when the request
        /// is not found for this client, when machine notification yields nothing, or on any
        /// exception.
        /// </summary>
        public async Task<bool?> UpdateStatus(int movingFurnitureId, int movingFurnitureStatusId, int? clientId, int? clientUserId)
        {
            try
            {
                var obj = await db.MovingFurnitures.Where(s => s.MovingFurnitureId == movingFurnitureId && s.ClientId == clientId).FirstOrDefaultAsync();

                if (obj == null)
                {
                    return null;
                }

                var movingFurnitureStatus = await db.MovingFurnitureStatus.Where(s => s.MovingFurnitureStatusId == movingFurnitureStatusId).FirstOrDefaultAsync();
                // The status row is looked up by id only, without a client filter.
                if (!movingFurnitureStatus!.IsSystemic)
                {
                    obj.MovingFurnitureStatusId = movingFurnitureStatusId;
                    await db.SaveChangesAsync();
                }
                else
                {
                    // Confirmed sends three notices in turn: to machines, to the admin mobile app,
                    // and a scheduled desktop notice. A save after each step commits that step, so
                    // a later failure does not undo an earlier one.
                    if ((int)SystemicStatus.Confirmed == movingFurnitureStatus!.MovingFurnitureStatusId)
                    {
                        // ارسال پیام اطلاع‌رسانی به دستگاه‌ها
                        var notificationData = await NotifyToMachinesAsync(movingFurnitureId);
                        // Without notification data, the method stops before the admin and desktop
                        // notices and returns null.
                        if (notificationData == null)
                            return null;

                        await db.SaveChangesAsync();

                        // ارسال درخواست اطلاع‌رسانی به موبایل ادمین
                        var response = await NotifyToAdmin(
                        title: GeneralMessage.NotificationMobileAppTitle,
                        description: string.Format(GeneralMessage.NotificationMobileAppDescription, obj.Code),
                        clientId: clientId,
                        datetime: DateTime.Now);

                        // The desktop notice that follows is timed at the execution day's midnight
                        // plus DummySendTime parsed as a TimeSpan. For example, an execute
                        // date-time of 14:30 with DummySendTime "08:00" gives 08:00 on that day.
                        // ExecuteDate must have a value at this point.
                        await db.SaveChangesAsync();

                        // ارسال خبر جدید به دستگاه
                        await Notify(
                            clientId: clientId,
                            clientBranchId: obj.ClientBranchId,
                            title: string.Format(NotificationItemMessage.SendMovingFurnitureToMachineMessage, obj.MovingFurnitureId, obj.Code, obj.ExecuteDateDisplay),
                            description: obj.Notes!,
                            deviceType: DeviceTypeService.GraphPlanDesktop,
                            packageDesktopAppId: notificationData.PackageDesktopAppId,
                            datetime: obj.ExecuteDate!.Value.Date.Add(TimeSpan.Parse(notificationData.DummySendTime)));
                        await db.SaveChangesAsync();
                    }

                    // Completed settles the payment state, then texts the customer, notifies the
                    // mobile app and updates the branch daily summary.
                    if ((int)SystemicStatus.Completed == movingFurnitureStatus!.MovingFurnitureStatusId)
                    {

                        // With no payment rows for the request, it is marked as paid outright;
                        // otherwise SetShipmentInvoiceBalance handles the balance. The lookup is
                        // tracked, so EF Core returns the same instance as obj and the change is
                        // saved later at the save call below.
                        var hasPayment = await db.MovingFurniturePayment.Where(x => x.MovingFurnitureId == movingFurnitureId && x.ClientId == clientId)
                            .AnyAsync();
                        if (!hasPayment)
                        {
                            var movingFurniture = await db.MovingFurnitures.Where(x => x.MovingFurnitureId == movingFurnitureId && x.ClientId == clientId).SingleOrDefaultAsync();
                            movingFurniture!.IsPaid = true;
                        }
                        else
                        {
                            await SetShipmentInvoiceBalance(movingFurnitureId, clientId);
                        }

                        // This tracked query again resolves to the already tracked request;
                        // Customer and MovingFurnitureStatus are read from it below.
                        var request = await db.MovingFurnitures.Where(s => s.MovingFurnitureId == movingFurnitureId && s.ClientId == clientId).FirstOrDefaultAsync();

                        // Builds the schedule text as the display date followed by the time range,
                        // for example "<date> 09:00 - 12:00".
                        var executeDate = $"{request!.ExecuteDateDisplay} {request!.StartTime} - {request!.EndTime}";

                        // The customer label is the name, with " - " and the mobile appended only
                        // when a mobile exists. The (long) cast drops any fractional part of
                        // Total.
                        var bodyMessage = Helper.ClientNotification.GetCompleteShipmentMessage(
                            $"{request.Customer!.Name} {(!string.IsNullOrEmpty(request.Customer!.Mobile) ? " - " + request.Customer!.Mobile : "")}",
                            executeDate,
                            request.Code!,
                            (long)request.Total!
                            );

                        // The SMS subject is the enum name of ClientNotificationType.Shipment
                        // followed by the status Value; the body is the completion message built
                        // above.
                        var sms = SMS.Send(request.Customer!.Mobile!, Enum.GetName(typeof(ClientNotificationType), ClientNotificationType.Shipment) + " " + request.MovingFurnitureStatus!.Value!, bodyMessage);

                        // This notice goes to the mobile device type and targets only this
                        // request's customer id.
                        await Notify(
                            clientId: clientId,
                            clientBranchId: request.ClientBranchId,
                            customerIdList: [(int)request.CustomerId!],
                            title: $"{NotificationItemMessage.CompleteMovingFurnitureMessage} {request.Customer!.Name} - {request.Code} - {executeDate}",
                            deviceType: DeviceTypeService.GraphPlanMobile);

                        // Pending changes, including any IsPaid update, are saved before
                        // AddClientBranchDailySummary runs for the request's branch.
                        await db.SaveChangesAsync();
                        await AddClientBranchDailySummary((int)request.ClientBranchId!, clientId);

                    }
                }

                return true;
            }
            catch (Exception e)
            {
                await LogError(e, GetType().Name + "/" + nameof(UpdateStatus), clientId, clientUserId, new { movingFurnitureId, movingFurnitureStatusId });
                return null;
            }
        }

        /// <summary>
        /// Stores a new ProfitMargin on one request of the client, following the same load,
        /// null-if-missing and save pattern as UpdateIsPaid.
        /// </summary>
        public async Task<bool?> UpdateProfitMargin(int movingFurnitureId, double profitMargin, int? clientId, int? clientUserId)
        {
            try
            {
                var obj = await db.MovingFurnitures.Where(s => s.MovingFurnitureId == movingFurnitureId && s.ClientId == clientId)
                    .FirstOrDefaultAsync();

                if (obj == null)
                {
                    return null;
                }

                obj.ProfitMargin = profitMargin;

                await db.SaveChangesAsync();

                return true;
            }
            catch (Exception e)
            {
                // Only ProfitMargin is logged, wrapped in a view model, so the request id does not
                // appear in this log entry.
                await LogError(e, GetType().Name + "/" + nameof(UpdateProfitMargin), clientId, clientUserId, new ClientModel.MovingFurnitureSection.MovingFurnitureViewModel() { ProfitMargin = profitMargin });
                return null;
            }
        }

        #region Report

        /// <summary>
        /// Builds a PDF list report with the same filters as Search but without paging, so every
        /// match is rendered. Each active filter is also printed as a report header. When an
        /// execution range is given, rows are grouped by execution date. The result is a PDF/A-2b
        /// document written into a MemoryStream.
        /// </summary>
        public async Task<Stream?> GetReportListAsPdf(ClientModel.MovingFurnitureSection.MovingFurnitureSearchModel model, int? clientId, int? clientUserId)
        {
            try
            {
                if (model.ClientBranchList == null || model.ClientBranchList.Count == 0)
                {
                    model.ClientBranchList = await GetClientUserBranches(clientUserId);
                }
                else
                {
                    await CheckClientUserClientBranch(model.ClientBranchList, clientUserId);
                }

                model.DateFrom = model.DateFrom.ChangeTime(0, 0, 0);
                model.DateTo = model.DateTo.ChangeTime(23, 59, 59);

                model.ExecuteDateFrom = model.ExecuteDateFrom.ChangeTime(0, 0, 0);
                model.ExecuteDateTo = model.ExecuteDateTo.ChangeTime(23, 59, 59);

                // Only the navigations this report prints are referenced: customer, branch,
                // machines and workers, with no prices or payments.
                var sources = db.MovingFurnitures
                    .Include(s => s.Customer)
                    .Include(s => s.ClientBranch)
                    .Include(s => s.MovingFurnitureMachine).ThenInclude(s => s.Machine)
                    .Include(s => s.MovingFurnitureWorker).ThenInclude(s => s.Worker);

                // get data
                var data = sources.Where(s =>
                        s.ClientId == clientId &&

                        (model.MachineList == null || s.MovingFurnitureMachine.Any(m => model.MachineList.Contains(m.MachineId))) &&

                        (model.CustomerId == null || s.CustomerId == model.CustomerId) &&
                        (string.IsNullOrEmpty(model.Notes) || (s.Notes != null && s.Notes.Contains(model.Notes))) &&
                        (model.Code == null || s.Code == model.Code) &&

                        (model.ClientBranchList == null || model.ClientBranchList.Contains(s.ClientBranchId)) &&

                        (model.DateFrom == null || s.RequestDate >= model.DateFrom) &&
                        (model.DateTo == null || s.RequestDate <= model.DateTo) &&

                        (model.ExecuteDateFrom == null || s.ExecuteDate >= model.ExecuteDateFrom) &&
                        (model.ExecuteDateTo == null || s.ExecuteDate <= model.ExecuteDateTo) &&

                        (string.IsNullOrEmpty(model.CustomerName) || s.Customer.Name.Contains(model.CustomerName)) &&
                        (string.IsNullOrEmpty(model.CustomerMobile) || s.Customer.Mobile.Contains(model.CustomerMobile)))
                    .Select(s => new
                    {
                        Customer = s.Customer.Name,
                        CustomerMobile = s.Customer.Mobile,

                        Code = s.Code,
                        RequestDate = s.RequestDate,
                        ExecuteDate = s.ExecuteDate,
                        Notes = s.Notes,

                        MachineList = s.MovingFurnitureMachine.Select(m => new { m.Machine.Name, m.Machine.Code }),
                        WorkerList = s.MovingFurnitureWorker.Select(m => new { m.Worker.Name, m.Worker.Code }),

                        ClientBranch = s.ClientBranch.Name,

                        Total = s.Total,
                    })
                    .AsNoTracking();

                // order data by executedate or requestdate
                if ((model.ExecuteDateFrom != null || model.ExecuteDateTo != null))
                {
                    // Within the same execution date, rows are ordered by the name of the first
                    // worker in the projected worker list.
                    data = data.OrderBy(s => s.ExecuteDate).ThenBy(s => s.WorkerList.Select(w => w.Name).FirstOrDefault());
                }
                else
                {
                    data = data.OrderByDescending(s => s.RequestDate);
                }

                // Turns the four bounds into display strings for the header; an out value may be
                // empty, and the headers below check for that.
                DateTimeHelper.GetDateRangeDisplay(model.ExecuteDateFrom, model.ExecuteDateTo, model.DateFrom, model.DateTo,
                    out string? executeDateFromDisplay,
                    out string? executeDateToDisplay,
                    out string? requestDateFromDisplay,
                    out string? requestDateToDisplay);

                // The query is deferred and runs when the signatory line is built, once for Any
                // and again for First.
                var users = db.ClientUsers.Where(s => s.ClientId == clientId
                        && !string.IsNullOrEmpty(s.EmailAddress))
                    .Select(s => new { s.CellNumber, s.EmailAddress, s.Name })
                    .AsNoTracking();

                var report = new MovingFurnitureReport();
                report.DisplayName = DocumentTitleMessage.MovingFurnitureReportList;

                // Lets the cell-number label split across a page break instead of being moved
                // whole to the next page.
                report.XrLabelCellNumber.KeepTogether = false;

                // Rows are ungrouped and labeled with the request date by default. An execution
                // range switches the grouping to ExecuteDateDisplay and the label to the execution
                // date.
                report.GroupField = null;
                var requestExecuteDate = GeneralMessage.RequestDate;
                if ((model.ExecuteDateFrom != null || model.ExecuteDateTo != null))
                {
                    if (!string.IsNullOrEmpty(executeDateFromDisplay) || !string.IsNullOrEmpty(executeDateToDisplay))
                    {
                        report.SetExecuteDateRangeHeaderBinding(executeDateFromDisplay!, executeDateToDisplay!);
                    }
                    report.GroupField = nameof(Item.ExecuteDateDisplay);
                    requestExecuteDate = GeneralMessage.ExecuteDate;
                }

                // The request-date header appears only when a bound is set and at least one
                // display string is non-empty.
                if ((model.DateFrom != null || model.DateTo != null))
                {
                    if (!string.IsNullOrEmpty(requestDateFromDisplay) || !string.IsNullOrEmpty(requestDateToDisplay))
                    {
                        report.SetRequestDateRangeHeaderBinding(requestDateFromDisplay!, requestDateToDisplay!);
                    }
                }

                // Machine names for the header are read by id, so the header lists the chosen
                // machines rather than those of the result rows.
                if (model.MachineList != null && model.MachineList.Count > 0)
                {
                    var machines = await db.Machines.Where(s => model.MachineList.Contains(s.MachineId)).Select(s => s.Name).ToListAsync();

                    report.SetMachineListHeaderBinding(machines.ToArray());
                }

                if (!string.IsNullOrEmpty(model.CustomerMobile))
                {
                    report.SetCustomerMobileHeaderBinding(model.CustomerMobile!);
                }

                if (!string.IsNullOrEmpty(model.CustomerName))
                {
                    report.SetCustomerNameHeaderBinding(model.CustomerName!);
                }

                // The customer's name is looked up within the client to fill the customer header.
                if (model.CustomerId != null)
                {
                    var customer = await db.Customers.Where(s => s.CustomerId == model.CustomerId && s.ClientId == clientId)
                     .Select(s => s.Name)
                     .SingleOrDefaultAsync();

                    report.SetCustomerHeaderBinding(customer!);
                }

                // ClientBranchList was filled earlier when empty, so this header normally lists
                // the user's branches even if none were chosen.
                if (model.ClientBranchList != null && model.ClientBranchList.Count > 0)
                {
                    var clientBranchs = await db.ClientBranches.Where(s => model.ClientBranchList.Contains(s.ClientBranchId))
                        .Select(s => s.Name)
                        .ToListAsync();

                    report.SetClientBranchListHeaderBinding(clientBranchs.ToArray());
                }

                if (!string.IsNullOrEmpty(model.Notes))
                {
                    report.SetNotesHeaderBinding(model.Notes!);
                }

                if (model.Code != null)
                {
                    report.SetCodeHeaderBinding(model.Code.ToString()!);
                }

                // The signatory is the name of the first client user with an email whose
                // CellNumber equals clientUserId; without a match the header is empty.
                report.SetSignatoryHeaderBinding(users.Any(x => x.CellNumber == clientUserId) ? users.First(x => x.CellNumber == clientUserId).Name! : string.Empty);

                // The query is materialized first, then each row is mapped in memory to the report
                // Item, with dates as short Persian strings. MovingFurnitureCost truncates before
                // formatting, so a Total of 1234567.8 becomes 1234567 and prints as "1,234,567".
                // Machines are joined with " | ", and workers as Name-Code pairs.
                report.DataSource = (await data.ToListAsync())
                .Select(s => new Item
                {
                    Customer = $"{s.Customer}",
                    CustomerMobile = $"{s.CustomerMobile}",
                    Code = s.Code!,

                    ExecuteDate = string.IsNullOrEmpty(s.ExecuteDate!.Value.ToString()) ? null : $"{requestExecuteDate}: {s.ExecuteDate!.Value.ToShortPersianDateString()}",
                    RequestDate = $"{String.Format(GeneralMessage.AutoShipmentFinalizationDescription, s.RequestDate.ToShortPersianDateString(), s.Notes)}",

                    ExecuteDateDisplay = $"{requestExecuteDate}: {s.ExecuteDate!.Value.ToPersianDayOfWeekName()} {s.ExecuteDate!.Value.ToShortPersianDateString()}",
                    MachineList = string.Join(" | ", s.MachineList.Select(s => $"{s.Name}")),

                    CreatorIdentity = ReportMessage.CreatorIdentity,
                    Workers = $"{GeneralMessage.Worker}: " + string.Join(" | ", s.WorkerList.Select(s => $"{s.Name}-{s.Code}")),
                    QQ = $"{ClientMessage.ClientBranch}: " + s.ClientBranch,
                    MovingFurnitureCost = ((long)s.Total!).ToString("n0"),
                    SumTotalPriceText = ReportMessage.SumTotalPriceText,

                    TotalMovingFurniture = s.Total,

                })
                .ToList();

                // The background image path is built relative to the process's current directory,
                // so the image must exist at that place when the app runs.
                string dir = Directory.GetCurrentDirectory();
                var path = Path.Combine(dir, @"..\Client\wwwroot\Report");
                var fullPath = Path.Combine(path, $"bg.png");
                report.BackgroundImage.Image = Image.FromFile(fullPath);

                // The document is created before export; Landscape is set to false just before
                // ExportToPdf writes into the stream.
                var stream = new MemoryStream();
                await report.CreateDocumentAsync();
                var pdfOptions = new PdfExportOptions() { PdfACompatibility = PdfACompatibility.PdfA2b };
                report.Landscape = false;
                report.ExportToPdf(stream, pdfOptions);

                return stream;
            }
            catch (Exception e)
            {
                // This log entry carries only the class name, without a method suffix.
                await LogError(e, GetType().Name, clientId, clientUserId, model);
                return null;
            }
        }

        /// <summary>
        /// Builds an HTML grid from Search's result, using the columns returned by
        /// MovingFurnitureGridHeadear. Search applies model.Skip and Take, so the grid holds only
        /// that page. After branches are filled here, Search takes its else branch and checks the
        /// now non-empty list again.
        /// </summary>
        public async Task<Stream?> GetReportListAsHtml(ClientModel.MovingFurnitureSection.MovingFurnitureSearchModel model, int? clientId, int? clientUserId)
        {
            try
            {
                if (model.ClientBranchList == null || model.ClientBranchList.Count == 0)
                {
                    model.ClientBranchList = await GetClientUserBranches(clientUserId);
                }
                else
                {
                    await CheckClientUserClientBranch(model.ClientBranchList, clientUserId);
                }
                // get data
                var data = await Search(model, clientId, clientUserId);
                if (data == null)
                {
                    return null;
                }

                // Data holds anonymous objects, so it is cast through the non-generic IEnumerable
                // to dynamic items for GenerateGridReport.
                var items = ((System.Collections.IEnumerable)data.Data!).Cast<dynamic>().AsEnumerable();
                var fieldList = MovingFurnitureGridHeadear();

                var response = await GenerateGridReport(items, fieldList);

                return response;
            }
            catch (Exception ex)
            {
                await LogError(ex, GetType().Name, clientId, clientUserId, model);
                return null;
            }
        }

        /// <summary>
        /// Produces an invoice for one request of the client: either a grid report without prices
        /// when hideCost is true, or a priced DevExpress PDF. Along the way it may start an
        /// exit-time monitoring call. Returns null when the request is missing or on any error.
        /// </summary>
        public async Task<Stream?> GetReportInvoice(int movingFurnitureId, int? invoiceNo, bool hideCost, int? clientId, int? clientUserId)
        {
            try
            {
                var data = await db.MovingFurnitures
                    .Include(s => s.Customer)
                    .Include(s => s.ClientBranch)
                    .Include(s => s.ClientBranch)
                    .ThenInclude(s => s.ClientBranchSetting)
                    .Include(s => s.Client).ThenInclude(s => s.ClientSetting)
                    .Include(s => s.MovingFurnitureMachine).ThenInclude(s => s.Machine)
                    .Include(s => s.MovingFurnitureMachine).ThenInclude(s => s.MachineType)
                    .Include(s => s.MovingFurnitureWorker).ThenInclude(s => s.Worker)
                    .Include(s => s.MovingFurnitureAdditionalCost).ThenInclude(s => s.AdditionalCost)
                    .Include(s => s.MovingFurnitureShipmentCost).ThenInclude(s => s.ShipmentCost)
                    .Include(s => s.MovingFurniturePayment)
                    .Where(s => s.MovingFurnitureId == movingFurnitureId && s.ClientId == clientId)
                    .SingleOrDefaultAsync();

                if (data == null)
                {
                    return null;
                }

                // This second query reads the branch's exit-time settings and GPS unit numbers
                // into a BatteryChargeViewModel without tracking.
                var m = db.MovingFurnitures.Where(s => s.MovingFurnitureId == movingFurnitureId).AsNoTracking();
                // StartCharge is the execute date plus StartTime, minus MovingFurnitureExitTime
                // minutes, with a missing setting counting as zero. For example, StartTime "09:00"
                // with 30 minutes gives 08:30 on the execute day. StartTime must parse as a
                // TimeSpan.
                var result = await m.Select(s => new BatteryChargeViewModel
                {
                    DesktopPackageAppName = s.ClientBranch.ClientBranchSetting!.MovingFurnitureExitTimeDesktopAppPackage!.Name,
                    MovingFurnitureExitTime = s.ClientBranch.ClientBranchSetting!.MovingFurnitureExitTime,
                    StartCharge = (DateTime)(s.ExecuteDate!.Value.Date.Add(TimeSpan.Parse(s.StartTime!)).AddMinutes((double)(0 - (s.ClientBranch.ClientBranchSetting!.MovingFurnitureExitTime ?? 0)))),
                    MonitoringCodes = s.GpsUnitNumber
                }).SingleOrDefaultAsync();
                if (result == null)
                {
                    return null;
                }
                // The monitoring step runs only while StartCharge plus 45 minutes is still in the
                // future; in the example above, that means before 09:15. Without GPS codes,
                // IsNotCallNow is set instead of calling.
                if (result!.StartCharge.AddMinutes(45) > DateTime.Now)
                {
                    if (result.MonitoringCodes == null || result!.MonitoringCodes!.Count == 0)
                    {
                        result!.IsNotCallNow = true;
                    }
                    else
                    {
                        var socketResult = await CallMonitoringMovingFurnitureExitTimeByCodesAsync(result.MonitoringCodes, callBySystem: true, clientId);
                    }
                }

                // Each additional cost and shipment cost becomes one invoice row with the cost
                // formatted "n0". Union compares anonymous objects by value, so rows with
                // identical Cost, No and Location collapse into one.
                var items = data.MovingFurnitureAdditionalCost.Select(s => new
                {
                    Cost = s.AdditionalCostPrice.ToString("n0"),
                    No = $"{ReportMessage.No}",
                    s.AdditionalCost.Location,
                })
                .Union(data.MovingFurnitureShipmentCost.Select(s => new
                {
                    Cost = s.ShipmentCostPrice.ToString("n0"),
                    No = $"{ReportMessage.No}",
                    s.ShipmentCost.Location,
                })
                ).ToList();

                // With hideCost, every row keeps its number and location but its cost becomes
                // null.
                if (hideCost)
                {
                    items = items.Select(item => new
                    {
                        Cost = (string)null!,
                        item.No,
                        item.Location,
                    }).ToList();
                }

                // get Report
                var report = GetMovingFurnitureInvoiceReport(true, false);
                // The title embeds invoiceNo through the MovingFurnitureInvoiceTitle format.
                report.DisplayName = DocumentTitleMessage.MovingFurnitureInvoice;
                report.Title.Text = $"{string.Format(ReportMessage.MovingFurnitureInvoiceTitle, invoiceNo)}";

                // By default the machine text is a count such as "3 <machine label>"; the count
                // cell keeps this text.
                var machineStr = $"{data.MovingFurnitureMachine.Count} {ClientMessage.Machine}";
                report.XrTableMachineCount.Text = $"{machineStr}";

                // With exactly one machine, its name and plate replace the count text. The plate
                // part is dropped when the branch does not require a license plate and the plate
                // is empty.
                if (data.MovingFurnitureMachine != null && data.MovingFurnitureMachine.Count == 1)
                {
                    var item = data.MovingFurnitureMachine.First();
                    machineStr = $"{item.Machine.Name!}: {item.MachineType.Plate}";
                    if ((data.ClientBranch!.ClientBranchSetting == null || !data.ClientBranch.ClientBranchSetting!.MovingFurnitureIsRequiredMachineLicensePlate) && string.IsNullOrEmpty(item.MachineType.Plate))
                    {
                        machineStr = item.Machine.Name!;
                    }
                }

                report.XrTableCellMachine.Text = machineStr;
                report.XrTableCellMachine.TextAlignment = TextAlignment.TopRight;
                // The machine cell takes the table's width minus the count cell and a 10-unit
                // margin.
                report.XrTableCellMachine.WidthF = (report.XrTable15.WidthF - report.XrTableMachineCount.WidthF) - 10;

                // Without costs, the priced cells are hidden and the invoice is returned as a
                // three-column grid report instead of the PDF layout.
                if (hideCost)
                {
                    report.XrTableCellCost.Visible = false;
                    report.XrTableMachineCount.Visible = false;
                    report.XrTableCellPriceTextTitle.Visible = false;
                    report.XrTableCellPriceText.Visible = false;
                    report.XrTableCellMachine.TextAlignment = TextAlignment.TopRight;
                    report.XrTableCellMachine.WidthF = (report.XrTable15.WidthF - report.XrTableMachineCount.WidthF) - 10;

                    // The header string splits on '|' into the columns "#", address and machine.
                    var header = "#"
                        + '|' + ReportMessage.Address
                        + '|' + ReportMessage.Machine;

                    var fieldList = header.Split('|').ToList();
                    // The page is 420 wide, and its height grows 20 per row over a base of 334;
                    // three rows give 394.
                    var pageSize = new PdfPageSize(420, (items.Count * 20) + 334);


                    // get Data
                    var response = await GenerateGridReport(items, fieldList, pageSize);

                    return response;
                }


                // A first row carries the machine amount text and the branch address ahead of the
                // cost rows.
                items.Insert(0, new
                {
                    Cost = $"{String.Format(TableTitleMessage.MachineAmount, machineStr)}",
                    No = $"{ReportMessage.No}",
                    Location = data.ClientBranch!.Address,
                });

                report.DataSource = items;

                // Unlike the list report, this background image path comes from
                // GetAbsolutePathBackgroundImage.
                var fullPath = await GetAbsolutePathBackgroundImage();

                report.BackgroundImage.Image = Image.FromFile(fullPath!);

                var stream = new MemoryStream();
                await report.CreateDocumentAsync();
                var pdfOptions = new PdfExportOptions() { PdfACompatibility = PdfACompatibility.PdfA2b };
                report.ExportToPdf(stream, pdfOptions);

                return stream;
            }
            catch (Exception e)
            {
                // The log entry records the request id, invoice number and hideCost flag.
                await LogError(e, GetType().Name, clientId, clientUserId, new { movingFurnitureId, invoiceNo, hideCost });
                return null;
            }
        }

        #endregion
    }
}
