using System;
using System.IO;
using System.Linq;
using EllaTro.Core.Classes;
using Xunit;

namespace EllaTro.Tests
{
    public class RepositoryTests
    {
        private readonly PrintDesignRepository repository = new PrintDesignRepository(null);

        public RepositoryTests()
        {
            // Every instance gets its own store file. No Reset is needed because these tests touch
            // no database.
            PrintDesignRepository.StoreFilePath = Path.Combine(TestEnvironment.NewFolder(), "PrintDesigns.json");
        }

        private string DefaultName(string belgeTipi)
        {
            // Single also asserts there is exactly one default for the type.
            return repository.GetDesigns(belgeTipi).Single(d => d.IsDefault).DesignName;
        }

        [Fact]
        public void Save_keeps_exactly_one_default_per_type()
        {
            // The first design saved for a type becomes its default; later saves do not take it.
            repository.Save(TestEnvironment.Design("ETIKET", "A", "SELECT 1"));
            repository.Save(TestEnvironment.Design("ETIKET", "B", "SELECT 2"));
            Assert.Equal("A", DefaultName("ETIKET"));

            // forceDefault moves the default to B.
            repository.Save(TestEnvironment.Design("ETIKET", "B", "SELECT 2"), forceDefault: true);
            Assert.Equal("B", DefaultName("ETIKET"));

            // Re-saving B updates it in place and keeps it default. Lookup by type ignores case
            // ("etiket").
            repository.Save(TestEnvironment.Design("ETIKET", "B", "SELECT 3"));
            Assert.Equal("B", DefaultName("ETIKET"));
            Assert.Equal("SELECT 3", repository.GetDesigns("etiket").Single(d => d.DesignName == "B").SqlText);
        }

        [Fact]
        public void Deleting_the_default_hands_it_to_the_first_remaining_by_name()
        {
            repository.Save(TestEnvironment.Design("FATURA", "Z", "SELECT 1"));
            repository.Save(TestEnvironment.Design("FATURA", "C", "SELECT 1"));
            repository.Save(TestEnvironment.Design("FATURA", "B", "SELECT 1"));

            // Name matching ignores case, so "z" removes "Z".
            repository.Delete("FATURA", "z");

            Assert.Equal(new[] { "B", "C" }, repository.GetDesigns("FATURA").Select(d => d.DesignName).OrderBy(n => n));
            // The new default is the first remaining design by name (B), not the first saved (C).
            Assert.Equal("B", DefaultName("FATURA"));
        }

        [Fact]
        public void GetDefault_picks_and_stores_one_when_none_is_marked()
        {
            // A store file in which no design is marked default.
            File.WriteAllText(PrintDesignRepository.StoreFilePath,
                "{\"designs\":[" +
                "{\"BelgeTipi\":\"ETIKET\",\"DesignName\":\"Kucuk\",\"IsDefault\":false,\"SqlText\":\"SELECT 1\",\"LayoutBase64\":\"\",\"CreatedOn\":\"\\/Date(0)\\/\",\"UpdatedOn\":\"\\/Date(0)\\/\"}," +
                "{\"BelgeTipi\":\"ETIKET\",\"DesignName\":\"Buyuk\",\"IsDefault\":false,\"SqlText\":\"SELECT 2\",\"LayoutBase64\":\"\",\"CreatedOn\":\"\\/Date(0)\\/\",\"UpdatedOn\":\"\\/Date(0)\\/\"}]}");

            // "Buyuk" is chosen ahead of the first entry in the file. The choice is written back,
            // so DefaultName then finds it marked.
            Assert.Equal("Buyuk", repository.GetDefault("ETIKET").DesignName);
            Assert.Equal("Buyuk", DefaultName("ETIKET"));
            // A type with no designs gives null.
            Assert.Null(repository.GetDefault("FATURA"));
        }

        [Fact]
        public void An_exported_design_imports_into_an_empty_store_as_its_types_default()
        {
            var file = Path.Combine(TestEnvironment.NewFolder(), "ETIKET_Urun.json");
            var service = new ImportExportService(null);
            service.ExportToFile(new[] { TestEnvironment.Design("ETIKET", "Urun", "SELECT * FROM Urun") }, file);

            // An import into an empty store makes the design its type's default. The layout base64
            // is kept unchanged.
            var imported = service.ImportFromFile(file);

            Assert.Single(imported);
            var stored = repository.GetDesigns("ETIKET").Single();
            Assert.True(stored.IsDefault);
            Assert.Equal("SELECT * FROM Urun", stored.SqlText);
            Assert.Equal(TestEnvironment.Layout(), stored.LayoutBase64);
        }
    }
}
