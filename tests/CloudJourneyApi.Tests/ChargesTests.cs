using System.Net;
using static CloudJourneyApi.Tests.Api;

namespace CloudJourneyApi.Tests;

public class ChargesTests
{
    [Fact]
    public void PostCreatesAChargeThatGetListsInOrder()
    {
        string name = Unique("Carga");
        var created = Call(HttpMethod.Post, "charges", new { Name = name, Order = 3 });
        Assert.True((bool)created["Exito"]);
        Assert.Equal(name, (string)Find("charges", (string)created["Values"]["Id"])["Name"]);
        var orders = List("charges").Select(c => (int)c["Order"]).ToList();
        // Other tests' charges share the list, so only the ascending Order sequence is checked,
        // not the content.
        Assert.Equal(orders.Order(), orders);
    }

    [Fact]
    public void PostRefusesANameThatExistsInAnyLetterCase()
    {
        string name = Unique("Carga");
        Call(HttpMethod.Post, "charges", new { Name = name, Order = 1 });
        // Only the letter case differs, so the duplicate check has to ignore case.
        var again = Call(HttpMethod.Post, "charges", new { Name = name.ToLowerInvariant(), Order = 2 });
        Assert.False((bool)again["Exito"]);
        Assert.Equal("La carga ya se encuentra registrada, por favor verifiqué.", (string)again["Message"]);
    }

    [Fact]
    public void PutUpdatesAKnownIdAndRefusesAnUnknownOne()
    {
        string id = Create("charges", new { Name = Unique("Carga"), Order = 1 });
        string name = Unique("Carga");
        Assert.True((bool)Call(HttpMethod.Put, "charges", new { Id = id, Name = name, Order = 2, Go = 1 })["Exito"]);
        var stored = Find("charges", id);
        Assert.Equal(name, (string)stored["Name"]);
        // Go is sent only in the Put, so reading back 1 shows the update stored it.
        Assert.Equal(1, (int)stored["Go"]);

        var unknown = Call(HttpMethod.Put, "charges", new { Id = Guid.NewGuid(), Name = name, Order = 2 });
        Assert.Equal("No se encontró el registro que desea actualizar, por favor verifiqué.", (string)unknown["Message"]);
    }

    [Fact]
    public void DeleteRemovesTheChargeAndItsResults()
    {
        string charge = Create("charges", new { Name = Unique("Carga"), Order = 1 });
        string criterion = Create("criteria", new { Name = Unique("Criterio"), Weight = 1, TypeAnalysis = 1, Order = 1 });
        var posted = Call(HttpMethod.Post, "result", new { Results = new[] { new { IdCharges = charge, IdCriteria = criterion, Value = 4 } } });
        string result = (string)posted["Values"]["createItems"][0]["Id"];

        // Deleting results by charge alone must not succeed, and the result must still exist
        // afterwards.
        Assert.NotEqual(HttpStatusCode.OK, Send(HttpMethod.Delete, "result?idCharges=" + charge).StatusCode);
        Assert.NotNull(Find("result", result));

        var deleted = Call(HttpMethod.Delete, "charges/" + charge);
        Assert.Equal("Carga eliminada correctamente", (string)deleted["Message"]);
        Assert.Null(Find("charges", charge));
        // Deleting the charge has to take its results with it.
        Assert.Null(Find("result", result));
    }
}
