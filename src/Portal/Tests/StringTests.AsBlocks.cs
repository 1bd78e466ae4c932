/*
 * Shows that cutting a string into fixed-size pieces and joining them again gives back the exact
 * original. One test uses an inline loop with blocks of 25 characters. The other uses the AsBlocks
 * extension with blocks of 35, passing each piece to a callback that appends it to a
 * StringBuilder. Both use a long JSON-like text with escaped characters and soft hyphens, so the
 * block boundaries fall in arbitrary places. AsBlocks lives in the same file as a static extension
 * class and walks the text from the start, calling the callback once per block in order.
 */
using System;
using System.Text;
using Xunit;

namespace QuaraNo.Cms.Portal.Tests
{
    /// <summary>
    /// Both tests use the same input and compare the rebuilt text with it using Assert.Equal.
    /// </summary>
    public class StringTests
    {

        /// <summary>
        /// Uses an inline version of the block loop, without the extension method.
        /// </summary>
        [Fact]
        public void StringInBlocksTest()
        {
            var sb = new StringBuilder();
            // The text is long and full of escapes, so most 25-character boundaries fall inside
            // words or escape sequences and not on natural breaks.
            string main =
                "{\"State\":\"Done\",\"Data\":{\"Key\":\"8tKfP6Z8gPeZTsbS-A-z3ZVLpmaPJNlASfEwetoHd1ypMnVkozPPAAy_sQ39i7raTGudiL0mCL2qjCa8k_5gjQ\",\"Info\":\"## ALGEMEEN\\\\n\\\\nTijdens het examen dienen mobiele telefoons uit te staan en niet op tafel te liggen. \\\\n\\\\n## BESCHIKBAAR GESTELDE MIDDELEN\\\\n\\\\nDit examen bestaat uit de onderstaande onderdelen. Controleer bij aanvang of u alle onderdelen heeft ont\u00ADvangen:\\\\n\\\\n- Een lijst van afkortingen & VRKI werkblad;\\\\n\\\\nAlle beschikbaar gestelde hulpmiddelen dienen na het afronden, dan wel na het verstrijken van de beschikbare tijd, te worden ingeleverd bij de examenleider. Het niet inleveren wordt beschouwd als een onregel\u00ADmatigheid/fraude in de zin van artikel 9 van het examenreglement, wat kan leiden tot het niet beoor\u00ADdelen van het examen.\\\\n\\\\n## HULPMIDDELEN VAN DE KANDIDAAT\\\\n\\\\nVoor deelname aan het examen zijn geen hulp\u00ADmiddelen van de kandidaat nood\u00ADzakelijk of toe\u00ADgestaan.\\\\n\\\\n## NORMERING\\\\n\\\\nDe norm is vastgesteld op 66% = 6 = voldoende.\\\\n\\\\nWij wensen u veel succes!\",\"PageType\":\"Markdown\",\"StartTimeFloat\":11.0,\"StartTime\":\"11:00:00\",\"DurationFloat\":1.75,\"Duration\":\"01:45:00\",\"DateExam\":\"2024-05-02T00:00:00\",\"ExamShortName\":\"MBV-MC\",\"Version\":101,\"CandidateNumber\":240693,\"Questions\":[{\"Id\":1451,\"Label\":\"13.1.4\",\"Execution\":\"MC\",\"Sort\":1,\"Question\":\"Onder wiens verantwoordelijkheid wordt de Beoordelingsrichtlijn BORG Beveiligingsbedrijf uitgegeven?\\\\n                        \",\"Answers\":[{\"FkAnswer\":5783,\"Answer\":\"Ministerie van Economische Zaken\",\"Priority\":-1868010561,\"selected\":false},{\"FkAnswer\":5784,\"Answer\":\"Nationaal Centrum voor Preventie\",\"Priority\":-924003419,\"selected\":false},{\"FkAnswer\":5785,\"Answer\":\"Centrum voor Criminaliteitspreventie en Veiligheid\",\"Priority\":-619761292,\"selected\":false},{\"FkAnswer\":5786,\"Answer\":\"Verbond van Beveiligingsorganisaties\",\"Priority\":1810764169,\"selected\":false}]},{\"Id\":1473,\"Label\":\"13.9.2\",\"Execution\":\"MC\",\"KeepOrder\":true,\"Sort\":2,\"Question\":\"De VRKI 2.0 is een methode om de risicoklasse te bepalen van objecten. \\\\nWelke van de onderstaande beweringen is juist?\\\\n\\\\nI: De VRKI bestaat uit een deel A en een deel B;\\\\n\\\\nII: De VRKI heeft ten doel te definiëren wat een risico is.\\\\n                        \",\"Answers\":[{\"FkAnswer\":5871,\"Answer\":\"Bewering I en bewering II zijn juist\",\"Priority\":1827,\"selected\":false},{\"FkAnswer\":5872,\"Answer\":\"Bewering I is juist en bewering II is niet juist\",\"Priority\":1828,\"selected\":false},{\"FkAnswer\":5873,\"Answer\":\"Bewering II is juist en bewering I is niet juist\",\"Priority\":1829,\"selected\":false},{\"FkAnswer\":5874,\"Answer\":\"Bewering I en bewering II zijn niet juist\",\"Priority\":1830,\"selected\":false}]},{\"Id\":1162,\"Label\":\"2.5.1\",\"Execution\":\"MC\",\"Sort\":3,\"Question\":\"Welke attractiviteitklassen gebruiken wij bij goederen in de VRKI voor bedrijven?\",\"Answers\":[{\"FkAnswer\":4627,\"Answer\":\"Laag, Middel, Gemiddeld Hoog en Zeer Hoog\",\"Priority\":-359395038,\"selected\":false},{\"FkAnswer\":4629,\"Answer\":\"Laag, Middel en Hoog\",\"Priority\":-183432938,\"selected\":false},{\"FkAnswer\":4630,\"Answer\":\"Goederen met een verschillende attractiviteit en waarden\",\"Priority\":533368479,\"selected\":false},{\"FkAnswer\":4628,\"Answer\":\"Laag, Middel, Hoog en Zeer Hoog\",\"Priority\":2075841178,\"selected\":false}]},{\"Id\":1209,\"Label\":\"4.1.4\",\"Execution\":\"MC\",\"Sort\":4,\"Question\":\"Wat voor document moet elke medewerker die betrokken zijn bij de gecertificeerde processen ondertekenen?\\\\n                        \",\"Answers\":[{\"FkAnswer\":4817,\"Answer\":\"Een document waarin is aangegeven dat zij zich houden aan de door het bedrijf gestelde regels voor geheimhouding\\\\n";
            // Any positive size works here; a size that does not divide the length leaves a
            // shorter final block.
            var blockSize = 25;
            // The length is read once into the loop variable, and the index moves forward by
            // exactly one block on each pass.
            for (int i = 0, lenght = main.Length; i < lenght; i+= blockSize)
            {
                // Math.Min shortens the last piece so Substring never reads past the end: for a
                // length of 60, the pieces start at 0, 25 and 50, with lengths 25, 25 and 10.
                sb.Append(main.Substring(i, Math.Min(lenght - i, blockSize)));
            }
            // Joining consecutive substrings restores the characters in their original order, so
            // equality holds wherever the boundaries fall.
            Assert.Equal(sb.ToString(),main);
        }

        /// <summary>
        /// Runs the same round trip through AsBlocks, with a block size of 35.
        /// </summary>
        [Fact]
        public void StringInBlocksWithExtensionTest()
        {
            var test = new StringBuilder();
            // This is the same text as the first test, so only the block size and the splitting
            // code differ between the two tests.
            string main =
                "{\"State\":\"Done\",\"Data\":{\"Key\":\"8tKfP6Z8gPeZTsbS-A-z3ZVLpmaPJNlASfEwetoHd1ypMnVkozPPAAy_sQ39i7raTGudiL0mCL2qjCa8k_5gjQ\",\"Info\":\"## ALGEMEEN\\\\n\\\\nTijdens het examen dienen mobiele telefoons uit te staan en niet op tafel te liggen. \\\\n\\\\n## BESCHIKBAAR GESTELDE MIDDELEN\\\\n\\\\nDit examen bestaat uit de onderstaande onderdelen. Controleer bij aanvang of u alle onderdelen heeft ont\u00ADvangen:\\\\n\\\\n- Een lijst van afkortingen & VRKI werkblad;\\\\n\\\\nAlle beschikbaar gestelde hulpmiddelen dienen na het afronden, dan wel na het verstrijken van de beschikbare tijd, te worden ingeleverd bij de examenleider. Het niet inleveren wordt beschouwd als een onregel\u00ADmatigheid/fraude in de zin van artikel 9 van het examenreglement, wat kan leiden tot het niet beoor\u00ADdelen van het examen.\\\\n\\\\n## HULPMIDDELEN VAN DE KANDIDAAT\\\\n\\\\nVoor deelname aan het examen zijn geen hulp\u00ADmiddelen van de kandidaat nood\u00ADzakelijk of toe\u00ADgestaan.\\\\n\\\\n## NORMERING\\\\n\\\\nDe norm is vastgesteld op 66% = 6 = voldoende.\\\\n\\\\nWij wensen u veel succes!\",\"PageType\":\"Markdown\",\"StartTimeFloat\":11.0,\"StartTime\":\"11:00:00\",\"DurationFloat\":1.75,\"Duration\":\"01:45:00\",\"DateExam\":\"2024-05-02T00:00:00\",\"ExamShortName\":\"MBV-MC\",\"Version\":101,\"CandidateNumber\":240693,\"Questions\":[{\"Id\":1451,\"Label\":\"13.1.4\",\"Execution\":\"MC\",\"Sort\":1,\"Question\":\"Onder wiens verantwoordelijkheid wordt de Beoordelingsrichtlijn BORG Beveiligingsbedrijf uitgegeven?\\\\n                        \",\"Answers\":[{\"FkAnswer\":5783,\"Answer\":\"Ministerie van Economische Zaken\",\"Priority\":-1868010561,\"selected\":false},{\"FkAnswer\":5784,\"Answer\":\"Nationaal Centrum voor Preventie\",\"Priority\":-924003419,\"selected\":false},{\"FkAnswer\":5785,\"Answer\":\"Centrum voor Criminaliteitspreventie en Veiligheid\",\"Priority\":-619761292,\"selected\":false},{\"FkAnswer\":5786,\"Answer\":\"Verbond van Beveiligingsorganisaties\",\"Priority\":1810764169,\"selected\":false}]},{\"Id\":1473,\"Label\":\"13.9.2\",\"Execution\":\"MC\",\"KeepOrder\":true,\"Sort\":2,\"Question\":\"De VRKI 2.0 is een methode om de risicoklasse te bepalen van objecten. \\\\nWelke van de onderstaande beweringen is juist?\\\\n\\\\nI: De VRKI bestaat uit een deel A en een deel B;\\\\n\\\\nII: De VRKI heeft ten doel te definiëren wat een risico is.\\\\n                        \",\"Answers\":[{\"FkAnswer\":5871,\"Answer\":\"Bewering I en bewering II zijn juist\",\"Priority\":1827,\"selected\":false},{\"FkAnswer\":5872,\"Answer\":\"Bewering I is juist en bewering II is niet juist\",\"Priority\":1828,\"selected\":false},{\"FkAnswer\":5873,\"Answer\":\"Bewering II is juist en bewering I is niet juist\",\"Priority\":1829,\"selected\":false},{\"FkAnswer\":5874,\"Answer\":\"Bewering I en bewering II zijn niet juist\",\"Priority\":1830,\"selected\":false}]},{\"Id\":1162,\"Label\":\"2.5.1\",\"Execution\":\"MC\",\"Sort\":3,\"Question\":\"Welke attractiviteitklassen gebruiken wij bij goederen in de VRKI voor bedrijven?\",\"Answers\":[{\"FkAnswer\":4627,\"Answer\":\"Laag, Middel, Gemiddeld Hoog en Zeer Hoog\",\"Priority\":-359395038,\"selected\":false},{\"FkAnswer\":4629,\"Answer\":\"Laag, Middel en Hoog\",\"Priority\":-183432938,\"selected\":false},{\"FkAnswer\":4630,\"Answer\":\"Goederen met een verschillende attractiviteit en waarden\",\"Priority\":533368479,\"selected\":false},{\"FkAnswer\":4628,\"Answer\":\"Laag, Middel, Hoog en Zeer Hoog\",\"Priority\":2075841178,\"selected\":false}]},{\"Id\":1209,\"Label\":\"4.1.4\",\"Execution\":\"MC\",\"Sort\":4,\"Question\":\"Wat voor document moet elke medewerker die betrokken zijn bij de gecertificeerde processen ondertekenen?\\\\n                        \",\"Answers\":[{\"FkAnswer\":4817,\"Answer\":\"Een document waarin is aangegeven dat zij zich houden aan de door het bedrijf gestelde regels voor geheimhouding\\\\n";
            // The lambda appends each block in the order it arrives, which is the order AsBlocks
            // produces them.
            main.AsBlocks(35,block => test.Append(block));
            // Passes only if every block was delivered once and in sequence.
            Assert.Equal(test.ToString(),main);
        }
        
    }
    
        
    /// <summary>
    /// Holds the block-splitting extension used by the second test.
    /// </summary>
    public static class StringExtensions {
        /// <summary>
        /// blockSize must be positive, because the index only moves forward by that amount. A null
        /// text throws NullReferenceException when its Length is read. An empty text never calls
        /// blockAction.
        /// </summary>
        public static void AsBlocks(this string text, int blockSize, Action<string> blockAction) {
            // The length is taken once, and the blocks are cut from the string as it was at the
            // start.
            var length = text.Length;
            // With a length of 70 and a block size of 35, the loop runs for i = 0 and i = 35 and
            // stops at 70.
            for (int i = 0; i < length; i += blockSize) {
                // The last block is cut to the characters that remain, and blockAction runs
                // synchronously before the next block is cut.
                blockAction(text.Substring(i, Math.Min(length - i, blockSize)));
            }
        }
    }
    
}
