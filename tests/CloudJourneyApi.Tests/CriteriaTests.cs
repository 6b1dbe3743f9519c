using static CloudJourneyApi.Tests.Api;

namespace CloudJourneyApi.Tests;

public class CriteriaTests
{
    private static string CreateCriterion(string name) =>
        Create("criteria", new { Name = name, Weight = 0.25m, TypeAnalysis = 2, Order = 1 });

    [Fact]
    public void PostCreatesACriterionThatGetListsAndRefusesItsNameAgain()
    {
        string name = Unique("Criterio");
        var stored = Find("criteria", CreateCriterion(name));
        Assert.Equal(name, (string)stored["Name"]);
        // 0.25 must come back exact, so the weight is stored with at least two decimals.
        Assert.Equal(0.25m, (decimal)stored["Weight"]);
        // An upper-case copy of the name is refused, so duplicate names are matched
        // case-insensitively.
        var again = Call(HttpMethod.Post, "criteria", new { Name = name.ToUpperInvariant(), Weight = 1, TypeAnalysis = 1, Order = 1 });
        Assert.Equal("El criterio ya se encuentra registrado, por favor verifiqué.", (string)again["Message"]);
    }

    [Fact]
    public void PutUpdatesACriterion()
    {
        string id = CreateCriterion(Unique("Criterio"));
        Assert.True((bool)Call(HttpMethod.Put, "criteria", new { Id = id, Name = Unique("Criterio"), Weight = 0.5m, TypeAnalysis = 3, Order = 2 })["Exito"]);
        Assert.Equal(0.5m, (decimal)Find("criteria", id)["Weight"]);
    }

    [Fact]
    public void DeleteRemovesACriterionOnce()
    {
        string id = CreateCriterion(Unique("Criterio"));
        Assert.Equal("Criterio eliminado correctamente", (string)Call(HttpMethod.Delete, "criteria/" + id)["Message"]);
        Assert.Null(Find("criteria", id));
        // A second delete of the same id reports failure, not success.
        Assert.False((bool)Call(HttpMethod.Delete, "criteria/" + id)["Exito"]);
    }
}
