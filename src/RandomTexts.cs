/*
 * Keeps a fixed list of short one-line texts and picks one with the shared Utils generator, so a
 * Srand seed makes the choice repeatable.
 */
using SteinkraftXNA.Framework;

namespace SteinkraftXNA {
  internal class RandomTexts {
    public static readonly string[] RandTxts = {
      "Talent borrows genius steals",
      "Made in Germany",
      "Work in progress", 
      "Bazinga",
      "Griefing impossible",
      "May lead to autism",
      "Cheap ripoff",
      "Not written in Java",
      "Ultraportable",
      "10 LOC LOL",
      "FAIL",
      "Hail to the queen",
      "Thats what she said",
      "Native code",
      "Herobrine",
      "Creeper free",
      "Like a boss",
      "YEEEEEAAAAAAAAAHHH",
      "I know that feel bro",
      "Forever Alone",
      "FFFFFFUUUUUUUUUUUU",
      "I accidentally it all",
      "All your blocks are belong to us",
      "A cat is fine too",
      "Broccoli Dog",
      "Bird is the word",
      "Basement Cat is watching",
      "COMBO BREAKER",
      "DO NOT WANT",
      "Interior Crocodile Alligator",
      "Longcat is long",
      "OM NOM NOM NOM",
      "So I herd u liek mudkip",
      "Women do not their showers",
      "PetraVis is now a meme",
      "Youre doing it wrong"
    };

    public static string GetRandomText() {
      // Rand is never negative, so the remainder is a valid index. With 36 entries, a Rand of 100
      // picks index 28, "DO NOT WANT". Adding or removing entries changes which text a seed picks.
      return RandTxts[Utils.Rand()%RandTxts.Length];
    }
  }
}
