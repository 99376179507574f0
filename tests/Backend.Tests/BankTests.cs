using System.Threading.Tasks;
using Domain.Entities;

namespace Backend.Tests
{
    public class BankTests : System.IDisposable
    {
        private readonly TestHost _host = new TestHost();

        public void Dispose() => _host.Dispose();

        [Fact]
        public async Task GetAllIGRBanks_lists_the_banks_in_the_database()
        {
            _host.Seed(new CollectionBank { BankCode = "011", BankName = "First Bank", IsActive = true, isInternal = false },
                new CollectionBank { BankCode = "058", BankName = "Guaranty Bank", IsActive = true, isInternal = false });

            var reply = await _host.Send("GetAllIGRBanksQuery", new { });

            Assert.True(reply.GetProperty("succeeded").GetBoolean());
            Assert.Equal(2, reply.GetProperty("data").GetArrayLength());
        }
    }
}
