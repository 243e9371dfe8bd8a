/*
 * Kinds of cash locker movement. Customer, Expense and DebtBankCheck are second names that share
 * the value of another member, so a switch cannot list both names of a pair.
 */
namespace Core.Enum.Table
{
    public enum ClientMoneyTransactionTypeEnum
    {
        Transfer = 0,
        HwaleMossarfeh = 1,
        CollectCustomer = 2,
        Customer = CollectCustomer,
        SupplierTransactions = 3,
        هزینه = 4,
        Expense = هزینه,
        CustomerBankCheckIn = 5,
        CustomerBankCheckMinusCollection = 6,
        SupplierBankCheck = 7,
        DebtBankCheck = SupplierBankCheck
    }
}
