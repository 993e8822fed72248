using System.Collections.Generic;

namespace BririTia
{
    // Remplace la fenêtre WPF de progression, qui ne tourne pas ici : elle garde les messages reçus
    public class ZalletoExportProgress
    {
        public List<string> Messages { get; } = new List<string>();

        public void UpdateProgress(string status, bool isIndeterminate = true) => Messages.Add(status);
    }
}
