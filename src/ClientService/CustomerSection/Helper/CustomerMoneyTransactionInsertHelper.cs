/*
 * Records a customer payment, split into visa and cash amounts, as locker money movements plus a
 * customer transaction, then applies it to sales bills. InsertCore checks the amounts and any
 * named bill, may reset the date, calls InsertClientMoneyTransaction to post the locker entries,
 * then maps and saves the CustomerMoneyTransaction. It then either settles the one named bill or
 * spreads the amount over the customer's unpaid bills, oldest first. All writes go through the
 * shared db context, with each stage saved by its own SaveChangesAsync call.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using AutoMapper;
using ClientModel.CustomerSection;
using ClientService.ClientSection;
using ClientService.ClientUserSection;
using Core.Enum.Table;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Options;
using Model;
using Model.ClientSection;
using Model.CustomerSection;
using Model.StockTransactionSection.Sales;
using MongoDB.Driver;
using Mongo;

namespace ClientService.CustomerSection.Helper
{
    public class CustomerMoneyTransactionInsertHelper:BaseService, ICustomerMoneyTransactionInsertHelper
    {
        private IClientMoneyTransactionService _clientMoneyTransactionService;
        private IClientUserService _clientUserService;
        public CustomerMoneyTransactionInsertHelper(SqlContext db, IMapper mapper, IMongoDatabaseSettings mongoDBSettings, IMongoClient mongoClient, IClientMoneyTransactionService clientMoneyTransactionSer , IClientUserService clientUserSer) : base(db, mapper, mongoDBSettings, mongoClient)
        {
            _clientMoneyTransactionService = clientMoneyTransactionSer;
            _clientUserService = clientUserSer;
        }

        /// <summary>
        /// Posts one CollectCustomer entry for visa and one for cash, each only when its locker id
        /// is set and its amount is positive, and stores the new ids on the same model it returns.
        /// A positive amount with no locker posts nothing.
        /// </summary>
        public async Task<CustomerMoneyTransactionViewModel> InsertClientMoneyTransaction(CustomerMoneyTransactionViewModel model,
            int clientId, string clientUserId)
        {
            if (model.VisaLockerId != null && model.PayVisa > 0)
            {
                ClientMoneyTransaction visaRes = await _clientMoneyTransactionService.Insert(model.PayVisa, 0, model.TransactionDate, model.VisaLockerId.Value, model.ClientBranchId, ClientMoneyTransactionTypeEnum.CollectCustomer, clientId, clientUserId);
                model.VisaClientMoneyTransactionId = visaRes.ClientMoneyTransactionId;
            }
            
            if (model.CashLockerId != null && model.PayCash > 0)
            {
                ClientMoneyTransaction cashRes = await _clientMoneyTransactionService.Insert(model.PayCash, 0,model.TransactionDate, model.CashLockerId.Value,model.ClientBranchId, ClientMoneyTransactionTypeEnum.CollectCustomer, clientId, clientUserId);
                model.CashClientMoneyTransactionId = cashRes.ClientMoneyTransactionId;
            }

            return model;
        }
        public async Task<CustomerMoneyTransaction> InsertCore(CustomerMoneyTransactionViewModel model,
            int clientId, string clientUserId)
        {
            // A zero total returns null before anything is written.
            if (model.PayVisa == 0 && model.PayCash == 0)
            {
                return null;
            }
            if (model.SalesBillId != null)
            {
                SalesBill sales = await db.SalesBills.Include(s => s.SalesBillPayment).FirstOrDefaultAsync(s => s.SalesBillId == model.SalesBillId && s.ClientId == clientId);
                // A named bill must belong to this client, have no payments yet, be unpaid and
                // have Total - Discount equal to the amount within 0.005. For example, total 100
                // with discount 10 passes with visa 50 and cash 40, but fails with 89.99.
                if (sales == null || sales.SalesBillPayment.Count > 0 || sales.IsPaid || Math.Abs(sales.Total - sales.Discount - (model.PayVisa + model.PayCash)) >= 0.005)
                {
                    return null;

                }

            }
            bool isHavePermissionForDate = await _clientUserService.CheckPermission(clientUserId, clientId, PartTypeEnum.Sales, PermissionTypeEnum.ChangeStockTransactionDate);
            // Without the date-change permission, the supplied date is replaced by the current UTC
            // time before the locker entries use it.
            if (isHavePermissionForDate == false)
            {
                model.TransactionDate = DateTime.UtcNow;
            }
            // Runs before mapping so the new locker transaction ids are copied into the entity.
            model = await InsertClientMoneyTransaction(model, clientId, clientUserId);
            CustomerMoneyTransaction _model = Mapper.Map<CustomerMoneyTransaction>(model);
            _model.CreatedDate = DateTime.UtcNow;
            _model.CreatedId = clientUserId;
            _model.ClientId = clientId;
            _model.Code = await NextCode<CustomerMoneyTransaction>(clientId);
            await db.CustomerMoneyTransactions.AddAsync(_model);
            // Saving here gives CustomerMoneyTransactionId a value before the bill payments below
            // refer to it.
            await db.SaveChangesAsync();

            if (model.SalesBillId!=null)
            {
                SalesBillPayment _payment = new SalesBillPayment
                {
                    SalesBillId=model.SalesBillId.Value,
                    CustomerMoneyTransactionId= _model.CustomerMoneyTransactionId,
                    Paid = model.PayVisa + model.PayCash
                };

                _payment = await Set4C(_payment, clientId, clientUserId);
                
                await db.SalesBillPayments.AddAsync(_payment);
                await db.SaveChangesAsync();
                // The bill is marked paid outright because the amount was already checked to equal
                // its full total.
                var _salesBill = await db.SalesBills.FirstAsync(s=>s.SalesBillId==model.SalesBillId && s.ClientId==clientId);
                _salesBill.IsPaid = true;
                await db.SaveChangesAsync();
            }
            else
            {

                float TotalPaid = model.PayVisa + model.PayCash;
                // The payment is applied to the oldest unpaid bills first.
                var _billsWithoutAny = await db.SalesBills.Where(s=>s.CustomerId==model.CustomerId && s.ClientId==clientId&&s.IsPaid==false)
                    .OrderBy(s => s.CreatedDate).ToListAsync();
                
                for (int i = 0; i < _billsWithoutAny.Count; i++)
                {
                    var current = _billsWithoutAny[i];
                    var total = current.Total - current.Discount;
                    // Reads saved payments only, which works because each earlier pass saves its
                    // own payment before the next bill.
                    var paid = db.SalesBillPayments.Where(s => s.SalesBillId == current.SalesBillId).Sum(s => s.Paid);
                    var remaining = total - paid;

                    var payment = new SalesBillPayment
                    {
                        SalesBillId = current.SalesBillId,
                        CustomerMoneyTransactionId = _model.CustomerMoneyTransactionId
                    };

                    payment = await Set4C(payment, clientId, clientUserId);

                    // For example, with 50 to spend, a bill with 30 left takes the else branch: it
                    // is paid 30 and marked paid, leaving 20. A next bill with 40 left takes this
                    // branch: it gets 20, stays unpaid, and the loop stops.
                    if (Math.Abs(remaining - TotalPaid) < 0.005 || remaining > TotalPaid)
                    {
                        payment.Paid = TotalPaid;
                        // Zero amounts add no payment row.
                        if ( payment.Paid > 0)
                        {
                            await db.SalesBillPayments.AddAsync(payment);
                        }
                        // The bill counts as paid only when the money covers what is left within
                        // 0.005.
                        if (Math.Abs(remaining - TotalPaid) < 0.005)
                        {
                            _billsWithoutAny[i].IsPaid = true;
                        }

                        await db.SaveChangesAsync();
                        break; // Done paying
                    }
                    else
                    {
                        payment.Paid = remaining;
                        if (payment.Paid > 0)
                        {
                            await db.SalesBillPayments.AddAsync(payment);
                        }
                        // The leftover carries to the next bill.
                        TotalPaid -= remaining;

                        _billsWithoutAny[i].IsPaid = true;
                        await db.SaveChangesAsync();
                    }
                }
                // If the money exceeds all unpaid bills, or none exist, the excess is recorded
                // only on the transaction and not on any bill.
                await db.SaveChangesAsync();

            }

            return _model;
        }
        
       
    }
}
