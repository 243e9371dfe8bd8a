using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Model.ClientSection
{
    public class ClientMoneyTransactionConfiguration : IEntityTypeConfiguration<ClientMoneyTransaction>
    {
        public void Configure(EntityTypeBuilder<ClientMoneyTransaction> builder)
        {
            builder.HasOne(s => s.RelatedClientMoneyTransaction).WithMany().HasForeignKey(s => s.RelatedClientMoneyTransactionId);
        }
    }
}
