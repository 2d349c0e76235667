// Stand-in for LUIS, Microsoft's hosted language-understanding service, which can't be reached here. It is not
// LUIS: it answers LUIS's query with the app in app.json beside it. An intent's score is the best word overlap
// between the query and one of its utterances (words shared / words in either); the entities are the entity
// words found in the query.
using System.Text.Json;
using System.Text.RegularExpressions;

var luis = JsonSerializer.Deserialize<Dictionary<string, Dictionary<string, string[]>>>(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "app.json")));
var app = WebApplication.Create(args);

app.MapGet("/luis/v1/application", (string q) =>
{
    var words = Words(q);
    var intents = luis["intents"].Select(i => new { intent = i.Key, score = i.Value.Max(u => Overlap(words, Words(u))) })
        .OrderByDescending(i => i.score);
    var entities = luis["entities"].SelectMany(e => e.Value.Where(words.Contains).Select(w => new { entity = w, type = e.Key }));
    return Results.Json(new { query = q, intents, entities });
});
app.Run();

static HashSet<string> Words(string text) => Regex.Split(text.ToLowerInvariant(), @"\W+").Where(w => w != "").ToHashSet();

static double Overlap(HashSet<string> a, HashSet<string> b) => (double)a.Intersect(b).Count() / a.Union(b).Count();
