using static CloudJourneyApi.Tests.Api;

namespace CloudJourneyApi.Tests;

public class ResultTests
{
    [Fact]
    public void PostInsertsNewResultsUpdatesExistingOnesAndTheCharges()
    {
        string name = Unique("Carga");
        string charge = Create("charges", new { Name = name, Order = 1 });
        string criterion = Create("criteria", new { Name = Unique("Criterio"), Weight = 1, TypeAnalysis = 1, Order = 1 });
        var first = Call(HttpMethod.Post, "result", new { Results = new[] { new { IdCharges = charge, IdCriteria = criterion, Value = 2 } } });
        string result = (string)first["Values"]["createItems"][0]["Id"];
        Assert.Equal(2, (int)Find("result", result)["Value"]);

        // Carrying the Id turns the result into an update instead of an insert. The charges sent
        // in the same body are updated as well, with their outcome under responseCharges.
        var second = Call(HttpMethod.Post, "result", new
        {
            Results = new[] { new { Id = result, IdCharges = charge, IdCriteria = criterion, Value = 5 } },
            Charges = new[] { new { Id = charge, Name = name, Order = 1, Go = 5 } },
        });
        Assert.Empty(second["Values"]["createItems"].AsArray());
        Assert.Single(second["Values"]["updateItems"].AsArray());
        Assert.True((bool)second["Values"]["responseCharges"]["Exito"]);
        Assert.Equal(5, (int)Find("result", result)["Value"]);
        Assert.Equal(5, (int)Find("charges", charge)["Go"]);
    }
}
