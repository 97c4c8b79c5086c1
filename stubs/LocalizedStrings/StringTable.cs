// Stand-in for the string table that the project's code reads its hidden strings from.
// The code names its own strings by id only, and the table behind the ids is not part of this
// project: by the owner's rule this file holds none of that text and decodes nothing. Each id
// answers one private-use character of its own, so callers that join with an answer and strip one
// character, or that key a dictionary by the answers, still work; the words themselves show as
// these markers.
namespace LocalizedStrings
{
    public static class StringTable
    {
        public static string Get(int id)
        {
            return ((char)(0xE000 + id)).ToString();
        }
    }
}
