/*
 * Fills a caller-supplied dictionary with localized labels for twelve qualifier ion columns. Each
 * qualifier gets eight keys, and every value is an ExtraPack of six language strings. The titles
 * flag chooses between full descriptive labels and short column abbreviations.
 */
using System.Collections.Generic;

namespace Fast.Config;

public static partial class SampleConfigGenerator
{
    // ── 延伸定義（12 個定性離子欄位） ──

    private static void AddQnPacks(Dictionary<string, ExtraPack> d, bool titles)
    {
        // n runs from 1 to 12 inclusive, and each pass writes eight keys, so 96 entries are set in
        // total. For example, n = 3 writes "Grid.Q3", "Grid.Q3Exp" and so on through
        // "Grid.Q3CoeR". The indexer replaces any existing key instead of throwing, so the most
        // recent call wins.
        for (int n = 1; n <= 12; n++)
        {
            // Both branches write the same eight keys, so titles changes only the label text,
            // never the key set.
            if (titles)
            {
                // The six strings go in the order German, French, Spanish, Italian, Simplified
                // Chinese, Traditional Chinese, going by their text. The bare qualifier label is
                // "Qualifier n" in all four European languages.
                d[$"Grid.Q{n}"]    = new ExtraPack($"Qualifier {n}",            $"Qualifier {n}",              $"Qualifier {n}",              $"Qualifier {n}",                $"定性离子 {n}",          $"定性離子 {n}");
                d[$"Grid.Q{n}Exp"] = new ExtraPack($"Qualifier {n} erwarteter Prozent", $"Qualifier {n} pourcentage attendu", $"Qualifier {n} porcentaje esperado", $"Qualifier {n} percentuale attesa", $"定性离子 {n} 预期百分比", $"定性離子 {n} 預期百分比");
                d[$"Grid.Q{n}Act"] = new ExtraPack($"Qualifier {n} tatsächlicher Prozent", $"Qualifier {n} pourcentage réel", $"Qualifier {n} porcentaje real", $"Qualifier {n} percentuale effettiva", $"定性离子 {n} 实际百分比", $"定性離子 {n} 實際百分比");
                d[$"Grid.Q{n}Diff"] = new ExtraPack($"Qualifier {n} Prozentdifferenz",  $"Qualifier {n} différence de pourcentage", $"Qualifier {n} diferencia de porcentaje", $"Qualifier {n} differenza percentuale", $"定性离子 {n} 百分比差", $"定性離子 {n} 百分比差");
                d[$"Grid.Q{n}Res"] = new ExtraPack($"Qualifier {n} Residuum",         $"Qualifier {n} résidu",        $"Qualifier {n} residuo",        $"Qualifier {n} residuo",        $"定性离子 {n} 残差",      $"定性離子 {n} 殘差");
                d[$"Grid.Q{n}Rev"] = new ExtraPack($"Qualifier {n} Prüfung",          $"Qualifier {n} revue",         $"Qualifier {n} revisión",       $"Qualifier {n} revisione",      $"定性离子 {n} 审核",      $"定性離子 {n} 審核");
                d[$"Grid.Q{n}Coe"] = new ExtraPack($"Qualifier {n} Coelution",        $"Qualifier {n} coélution",     $"Qualifier {n} coelución",      $"Qualifier {n} coeluizione",    $"定性离子 {n} 共流出",     $"定性離子 {n} 共流出");
                d[$"Grid.Q{n}CoeR"] = new ExtraPack($"Qualifier {n} Coelution-Prüfung", $"Qualifier {n} revue de coélution", $"Qualifier {n} revisión de coelución", $"Qualifier {n} revisione coeluizione", $"定性离子 {n} 共流出审核", $"定性離子 {n} 共流出審核");
            }
            else
            {
                // Each short form keeps the "Q{n}" prefix and adds a brief per-language suffix.
                // The Coe suffix is the same in all six languages.
                d[$"Grid.Q{n}"]    = new ExtraPack($"Q{n}",    $"Q{n}",   $"Q{n}",   $"Q{n}",   $"Q{n}",   $"Q{n}");
                d[$"Grid.Q{n}Exp"] = new ExtraPack($"Q{n}Erw", $"Q{n}Att", $"Q{n}Esp", $"Q{n}Att", $"Q{n}预", $"Q{n}預");
                d[$"Grid.Q{n}Act"] = new ExtraPack($"Q{n}Ist", $"Q{n}Réel",$"Q{n}Real",$"Q{n}Eff",$"Q{n}实",$"Q{n}實");
                d[$"Grid.Q{n}Diff"] = new ExtraPack($"Q{n}Abw",$"Q{n}Éc", $"Q{n}Dif", $"Q{n}Dif", $"Q{n}差",$"Q{n}差");
                d[$"Grid.Q{n}Res"]  = new ExtraPack($"Q{n}Res",$"Q{n}Res", $"Q{n}Res", $"Q{n}Res", $"Q{n}残",$"Q{n}殘");
                d[$"Grid.Q{n}Rev"]  = new ExtraPack($"Q{n}Bew",$"Q{n}Rev", $"Q{n}Rev", $"Q{n}Rev", $"Q{n}审",$"Q{n}審");
                d[$"Grid.Q{n}Coe"]  = new ExtraPack($"Q{n}Coe",$"Q{n}Coe", $"Q{n}Coe", $"Q{n}Coe", $"Q{n}Coe",$"Q{n}Coe");
                d[$"Grid.Q{n}CoeR"] = new ExtraPack($"Q{n}CoeB",$"Q{n}CoeR",$"Q{n}CoeR",$"Q{n}CoeR",$"Q{n}共审",$"Q{n}共審");
            }
        }
    }
}
