/*
 * Checks that cutting a long string into fixed-size pieces and appending them in order rebuilds it
 * exactly: once with an inline loop using blocks of 25 characters, and once through the AsBlocks
 * extension using blocks of 35. Both tests use the same long verbatim literal, so the pieces cross
 * its quotes, backslashes and non-ASCII letters at many places. Neither test depends on what the
 * literal says, only on its characters being restored in order.
 */
using System.Text;
using QuaraNo.Cms.Portal.Tests.Common;

namespace QuaraNo.Cms.Portal.Tests;

public class StringTests
{
    /// <summary>
    /// The inline loop mirrors AsBlocks, so this test covers the slicing arithmetic without the
    /// extension method.
    /// </summary>
    [Fact]
    public void StringInBlocksTest()
    {
        // The builder gathers the pieces in the order they are cut; appending out of order would
        // fail the final comparison.
        var test = new StringBuilder();
        // In a verbatim literal a doubled quote is one quote character and backslash sequences are
        // not escapes, so each \\n here stays as two backslashes followed by n rather than a line
        // break.
        var text = @"{""State"":""Done"",""Data"":{""Key"":""KEY_PLACEHOLDER"",""Info"":""## ALGEMEEN\\n\\nTijdens het examen dienen mobiele telefoons uit te staan en niet op tafel te liggen. \\n\\n## BESCHIKBAAR GESTELDE MIDDELEN\\n\\nDit examen bestaat uit de onderstaande onderdelen. Controleer bij aanvang of u alle onderdelen heeft ont­vangen:\\n\\n- Een lijst van afkortingen & VRKI werkblad;\\n\\nAlle beschikbaar gestelde hulpmiddelen dienen na het afronden, dan wel na het verstrijken van de beschikbare tijd, te worden ingeleverd bij de examenleider. Het niet inleveren wordt beschouwd als een onregel­matigheid/fraude in de zin van artikel 9 van het examenreglement, wat kan leiden tot het niet beoor­delen van het examen.\\n\\n## HULPMIDDELEN VAN DE KANDIDAAT\\n\\nVoor deelname aan het examen zijn geen hulp­middelen van de kandidaat nood­zakelijk of toe­gestaan.\\n\\n## NORMERING\\n\\nDe norm is vastgesteld op 66% = 6 = voldoende.\\n\\nWij wensen u veel succes!"",""PageType"":""Markdown"",""StartTimeFloat"":11.0,""StartTime"":""11:00:00"",""DurationFloat"":1.75,""Duration"":""01:45:00"",""DateExam"":""2024-05-02T00:00:00"",""ExamShortName"":""MBV-MC"",""Version"":101,""CandidateNumber"":240693,""Questions"":[{""Id"":1451,""Label"":""13.1.4"",""Execution"":""MC"",""Sort"":1,""Question"":""Onder wiens verantwoordelijkheid wordt de Beoordelingsrichtlijn BORG Beveiligingsbedrijf uitgegeven?\\n                        "",""Answers"":[{""FkAnswer"":5783,""Answer"":""Ministerie van Economische Zaken"",""Priority"":-1868010561,""selected"":false},{""FkAnswer"":5784,""Answer"":""Nationaal Centrum voor Preventie"",""Priority"":-924003419,""selected"":false},{""FkAnswer"":5785,""Answer"":""Centrum voor Criminaliteitspreventie en Veiligheid"",""Priority"":-619761292,""selected"":false},{""FkAnswer"":5786,""Answer"":""Verbond van Beveiligingsorganisaties"",""Priority"":1810764169,""selected"":false}]},{""Id"":1473,""Label"":""13.9.2"",""Execution"":""MC"",""KeepOrder"":true,""Sort"":2,""Question"":""De VRKI 2.0 is een methode om de risicoklasse te bepalen van objecten. \\nWelke van de onderstaande beweringen is juist?\\n\\nI: De VRKI bestaat uit een deel A en een deel B;\\n\\nII: De VRKI heeft ten doel te definiëren wat een risico is.\\n                        "",""Answers"":[{""FkAnswer"":5871,""Answer"":""Bewering I en bewering II zijn juist"",""Priority"":1827,""selected"":false},{""FkAnswer"":5872,""Answer"":""Bewering I is juist en bewering II is niet juist"",""Priority"":1828,""selected"":false},{""FkAnswer"":5873,""Answer"":""Bewering II is juist en bewering I is niet juist"",""Priority"":1829,""selected"":false},{""FkAnswer"":5874,""Answer"":""Bewering I en bewering II zijn niet juist"",""Priority"":1830,""selected"":false}]},{""Id"":1162,""Label"":""2.5.1"",""Execution"":""MC"",""Sort"":3,""Question"":""Welke attractiviteitklassen gebruiken wij bij goederen in de VRKI voor bedrijven?"",""Answers"":[{""FkAnswer"":4627,""Answer"":""Laag, Middel, Gemiddeld Hoog en Zeer Hoog"",""Priority"":-359395038,""selected"":false},{""FkAnswer"":4629,""Answer"":""Laag, Middel en Hoog"",""Priority"":-183432938,""selected"":false},{""FkAnswer"":4630,""Answer"":""Goederen met een verschillende attractiviteit en waarden"",""Priority"":533368479,""selected"":false},{""FkAnswer"":4628,""Answer"":""Laag, Middel, Hoog en Zeer Hoog"",""Priority"":2075841178,""selected"":false}]},{""Id"":1209,""Label"":""4.1.4"",""Execution"":""MC"",""Sort"":4,""Question"":""Wat voor document moet elke medewerker die betrokken zijn bij de gecertificeerde processen ondertekenen?\\n                        "",""Answers"":[{""FkAnswer"":4817,""Answer"":""Een document waarin is aangegeven dat zij zich houden aan de door het bedrijf gestelde regels voor geheimhouding\\n";
        // Length counts UTF-16 code units, which is also what Substring indexes, so a cut may
        // split a surrogate pair and concatenation still restores the exact sequence.
        var textLength = text.Length;
        // With 25, offsets run 0, 25, 50 and on; a text of 60 units would give pieces of 25, 25
        // and 10.
        var blockSize = 25;
        // The loop stops once i reaches or passes textLength, so no empty piece is appended at the
        // end, even when the length is an exact multiple of 25.
        for (int i = 0; i < textLength; i += blockSize)
        {
            // Math.Min trims the final piece to what is left: at i = 50 of a 60-unit text it takes
            // 10, not 25, which keeps Substring from throwing ArgumentOutOfRangeException.
            test.Append(text.Substring(i, Math.Min(textLength - i, blockSize)));
        }
        // Equality of the rebuilt text shows no unit was dropped, duplicated or reordered across
        // piece boundaries.
        Assert.Equal(test.ToString(), text);
    }
    
    /// <summary>
    /// This is the same round trip as above, but the AsBlocks extension does the slicing and the
    /// callback does the appending.
    /// </summary>
    [Fact]
    public void StringInBlocksWithExtensionTest()
    {
        // The lambda below captures this builder, which grows on each callback.
        var test = new StringBuilder();
        // The literal is identical to the first test's, so any difference in outcome comes from
        // the block size and the extension, not the input.
        var text = @"{""State"":""Done"",""Data"":{""Key"":""KEY_PLACEHOLDER"",""Info"":""## ALGEMEEN\\n\\nTijdens het examen dienen mobiele telefoons uit te staan en niet op tafel te liggen. \\n\\n## BESCHIKBAAR GESTELDE MIDDELEN\\n\\nDit examen bestaat uit de onderstaande onderdelen. Controleer bij aanvang of u alle onderdelen heeft ont­vangen:\\n\\n- Een lijst van afkortingen & VRKI werkblad;\\n\\nAlle beschikbaar gestelde hulpmiddelen dienen na het afronden, dan wel na het verstrijken van de beschikbare tijd, te worden ingeleverd bij de examenleider. Het niet inleveren wordt beschouwd als een onregel­matigheid/fraude in de zin van artikel 9 van het examenreglement, wat kan leiden tot het niet beoor­delen van het examen.\\n\\n## HULPMIDDELEN VAN DE KANDIDAAT\\n\\nVoor deelname aan het examen zijn geen hulp­middelen van de kandidaat nood­zakelijk of toe­gestaan.\\n\\n## NORMERING\\n\\nDe norm is vastgesteld op 66% = 6 = voldoende.\\n\\nWij wensen u veel succes!"",""PageType"":""Markdown"",""StartTimeFloat"":11.0,""StartTime"":""11:00:00"",""DurationFloat"":1.75,""Duration"":""01:45:00"",""DateExam"":""2024-05-02T00:00:00"",""ExamShortName"":""MBV-MC"",""Version"":101,""CandidateNumber"":240693,""Questions"":[{""Id"":1451,""Label"":""13.1.4"",""Execution"":""MC"",""Sort"":1,""Question"":""Onder wiens verantwoordelijkheid wordt de Beoordelingsrichtlijn BORG Beveiligingsbedrijf uitgegeven?\\n                        "",""Answers"":[{""FkAnswer"":5783,""Answer"":""Ministerie van Economische Zaken"",""Priority"":-1868010561,""selected"":false},{""FkAnswer"":5784,""Answer"":""Nationaal Centrum voor Preventie"",""Priority"":-924003419,""selected"":false},{""FkAnswer"":5785,""Answer"":""Centrum voor Criminaliteitspreventie en Veiligheid"",""Priority"":-619761292,""selected"":false},{""FkAnswer"":5786,""Answer"":""Verbond van Beveiligingsorganisaties"",""Priority"":1810764169,""selected"":false}]},{""Id"":1473,""Label"":""13.9.2"",""Execution"":""MC"",""KeepOrder"":true,""Sort"":2,""Question"":""De VRKI 2.0 is een methode om de risicoklasse te bepalen van objecten. \\nWelke van de onderstaande beweringen is juist?\\n\\nI: De VRKI bestaat uit een deel A en een deel B;\\n\\nII: De VRKI heeft ten doel te definiëren wat een risico is.\\n                        "",""Answers"":[{""FkAnswer"":5871,""Answer"":""Bewering I en bewering II zijn juist"",""Priority"":1827,""selected"":false},{""FkAnswer"":5872,""Answer"":""Bewering I is juist en bewering II is niet juist"",""Priority"":1828,""selected"":false},{""FkAnswer"":5873,""Answer"":""Bewering II is juist en bewering I is niet juist"",""Priority"":1829,""selected"":false},{""FkAnswer"":5874,""Answer"":""Bewering I en bewering II zijn niet juist"",""Priority"":1830,""selected"":false}]},{""Id"":1162,""Label"":""2.5.1"",""Execution"":""MC"",""Sort"":3,""Question"":""Welke attractiviteitklassen gebruiken wij bij goederen in de VRKI voor bedrijven?"",""Answers"":[{""FkAnswer"":4627,""Answer"":""Laag, Middel, Gemiddeld Hoog en Zeer Hoog"",""Priority"":-359395038,""selected"":false},{""FkAnswer"":4629,""Answer"":""Laag, Middel en Hoog"",""Priority"":-183432938,""selected"":false},{""FkAnswer"":4630,""Answer"":""Goederen met een verschillende attractiviteit en waarden"",""Priority"":533368479,""selected"":false},{""FkAnswer"":4628,""Answer"":""Laag, Middel, Hoog en Zeer Hoog"",""Priority"":2075841178,""selected"":false}]},{""Id"":1209,""Label"":""4.1.4"",""Execution"":""MC"",""Sort"":4,""Question"":""Wat voor document moet elke medewerker die betrokken zijn bij de gecertificeerde processen ondertekenen?\\n                        "",""Answers"":[{""FkAnswer"":4817,""Answer"":""Een document waarin is aangegeven dat zij zich houden aan de door het bedrijf gestelde regels voor geheimhouding\\n";
        // A block size of 35 differs from the 25 above, so the cuts fall at other offsets; a
        // 60-unit text would give pieces of 35 and 25.
        text.AsBlocks(35, (block) =>
        {
            // AsBlocks calls this synchronously in offset order, which is what lets plain
            // appending rebuild the text.
            test.Append(block);
        });
        // The check runs after AsBlocks returns, when every piece has been appended.
        Assert.Equal(test.ToString(), text);
    }
}
