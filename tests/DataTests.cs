/*
 * Drives Data through its evaluate and report path with key lists parsed by TheTool, reading
 * report.txt back to check totals, matched keys, probabilities and scores. Other tests call Data's
 * static scoring methods directly and then read the static realATSR and realConc fields, so each
 * field check must follow the call it reports on. Tests run one at a time because they share that
 * file and those fields.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Tes;
using Xunit;

// printPerformance writes report.txt in the working folder and Data keeps static fields.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tes.Tests {
    public class DataTests {

        // Runs the Evaluate job on the two lists and returns report.txt with its spacing folded.
        static List<string> evaluateAndRead(List<int> gt, List<int> a) {
            var data = new Data { listK_gt = gt, listK_a = a };
            data.evaluate();
            data.printPerformance();
            // Whitespace runs become single spaces and ends are trimmed, so "Total:   4" matches
            // "Total: 4" whatever padding the report uses.
            return File.ReadAllLines("report.txt").Select(l => Regex.Replace(l, @"\s+", " ").Trim()).ToList();
        }

        [Fact]
        public void evaluate_fromBoxTexts_writesReport() {
            // The Algo text " 50" is trimmed before parsing, giving keys 12, 50, 95 and 130.
            var report = evaluateAndRead(TheTool.splitText_getListInt("10,20,50,90", ","),
                TheTool.splitText_getListInt("12, 50,95,130", ","));

            Assert.Contains("Total: 4 {10,20,50,90}", report);
            Assert.Contains("Correct: 3 {10,50,90} (GT)", report);
            // The matched Algo keys, paired in order with GT keys 10, 50 and 90; 130 has no
            // partner and shows up as inserted.
            Assert.Contains("{12,50,95} (K)", report);
            Assert.Contains("Deleted: 1 {20}", report);
            Assert.Contains("Inserted: 1 {130}", report);
            Assert.Contains("Accuracy: 0.5", report);
            // Clamped scores, with the unclamped ones in parentheses.
            Assert.Contains("10-50 | 12-50 | 1.0000 (0.9500) | 1.0000 (0.9700)", report);
        }

        [Fact]
        public void matching_nearestNeighbour_collapsesSharedPick() {
            // 10 ties between 8 and 12 and keeps the later; 20 also picks 12 and, farther, is dropped.
            var data = new Data { listK_gt = new List<int> { 10, 20, 50 }, listK_a = new List<int> { 8, 12, 48 } };
            data.evaluate();

            Assert.Equal(new[] { 10, 50 }, data.listK_gt_matched);
            Assert.Equal(new[] { 12, 48 }, data.listK_a_matched);
        }

        [Fact]
        public void fewerThanTwoPoints_countsAllDeletedAndInserted() {
            var report = evaluateAndRead(new List<int> { 10, 50 }, new List<int> { 12 });

            Assert.Contains("Correct: 1 {10} (GT)", report);
            Assert.Contains("Deleted: 2 {50}", report);
            Assert.Contains("Inserted: 1 {}", report);
            // With one matched pair there is nothing to score, so the report ends at the pair
            // table's header.
            Assert.Equal("GT | A | ATSR | Concordance", report.Last());

            // An empty Algo box: the detector found nothing, so every GT key is deleted.
            report = evaluateAndRead(new List<int> { 10, 50 }, new List<int>());
            Assert.Contains("Correct: 0 {} (GT)", report);
            Assert.Contains("Deleted: 2 {10,50}", report);
            Assert.Contains("Deletion Prob.: 1", report);
        }

        [Fact]
        public void scores_clampedWithRealValuesKept() {
            // The returned ATSR is clamped to 1, while realATSR keeps the unclamped 0.96.
            Assert.Equal(1f, Data.eva_step2_1_1_calATSR(new[] { 0, 100 }, new[] { 3, 101 }));
            Assert.Equal(0.96f, Data.realATSR, 4);
            // Disjoint segments give a real ATSR of -3 and a returned 0.
            Assert.Equal(0f, Data.eva_step2_1_1_calATSR(new[] { 10, 20 }, new[] { 30, 40 }));
            Assert.Equal(-3f, Data.realATSR, 4);
            // A GT segment of zero length returns 0.
            Assert.Equal(0f, Data.eva_step2_1_1_calATSR(new[] { 10, 10 }, new[] { 10, 20 }));

            // Within range, the returned concordance and realConc are both 0.75.
            Assert.Equal(0.75f, Data.eva_step2_1_2_calConcordance(new[] { 10, 50 }, new[] { 20, 60 }), 4);
            Assert.Equal(0.75f, Data.realConc, 4);
            // Disjoint segments are not floored.
            Assert.Equal(-1f, Data.eva_step2_1_2_calConcordance(new[] { 10, 20 }, new[] { 30, 40 }), 4);
        }

        [Fact]
        public void probabilities_fromUncoveredSpans() {
            var report = evaluateAndRead(new List<int> { 10, 50 }, new List<int> { 20, 60 });
            // For GT 10 to 50 against Algo 20 to 60, the expected error rate of 0.4 splits into
            // 0.2 insertion and 0.2 deletion, and correctness is 1 - 0.4.
            Assert.Contains("Error Prob.: 0.4", report);
            Assert.Contains("Insertion Prob.: 0.2", report);
            Assert.Contains("Deletion Prob.: 0.2", report);
            Assert.Contains("Correctness Prob.: 0.8", report);

            // A zero frame span leaves the rates at 0.
            report = evaluateAndRead(new List<int> { 10 }, new List<int> { 10 });
            Assert.Contains("Error Prob.: 0", report);
            Assert.Contains("Correctness Prob.: 1", report);
        }

        [Fact]
        public void boxText_skipsNonNumbers_andSubtractRemovesOneEach() {
            Assert.Equal(new[] { 10, 50, 90 }, TheTool.splitText_getListInt("10, 50,,x,90", ","));
            // The separator can be any string, not only a comma.
            Assert.Equal(new[] { 10, 50 }, TheTool.splitText_getListInt("10_50", "_"));
            Assert.Empty(TheTool.splitText_getListInt("", ","));

            var list = new List<int> { 10, 10, 20 };
            // Only the first 10 is removed, so the duplicate stays.
            TheTool.list_subtract(list, new List<int> { 10 });
            Assert.Equal(new[] { 10, 20 }, list);
        }
    }
}
