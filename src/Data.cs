/*
 * Scores a list of key frames found by an algorithm against a ground-truth list. evaluate runs
 * fixed steps on a fresh Performance: it takes the frame span, matches points by nearest neighbour
 * into two parallel lists, and scores ATSR and concordance for each interval between consecutive
 * matched pairs. It then averages those scores and derives probabilities from the frame span.
 * printPerformance writes the counts, scores and a per-interval table to report.txt. The static
 * ATSR and concordance helpers also leave their unclamped last value in two static fields, which
 * the table prints beside the clamped ones.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Tes {
    public class Data {

        #region initial input & easy calc
        /// <summary>
        /// Ground-truth and algorithm key frames. Matching expects each list in ascending order,
        /// and MainWindow replaces both lists before each evaluation.
        /// </summary>
        public List<int> listK_gt = new List<int>();
        public List<int> listK_a = new List<int>();
        
        /// <summary>
        /// Parallel lists filled by matching: index i pairs a ground-truth frame with the found
        /// frame matched to it.
        /// </summary>
        public List<int> listK_gt_matched = new List<int>();
        public List<int> listK_a_matched = new List<int>();

        /// <summary>
        /// Span of all input frames, set by eva_step0_checkSize. frame_size divides the
        /// probabilities and decides whether MainWindow draws.
        /// </summary>
        public int frame_first;
        public int frame_last;
        public int frame_size;

        #endregion

        Performance p = new Performance();
        List<String> report_ATSR_r = new List<string>();

        /// <summary>
        /// Unclamped results of the last calATSR and calConcordance calls. Being static, they are
        /// shared by every Data instance.
        /// </summary>
        public static float realATSR = 0, realConc = 0;

        #region PUBLIC
        public void evaluate() {

            // A fresh Performance keeps counts and score lists from piling up across runs. Order
            // matters: frame_size must exist before the probability step, and the per-interval
            // lists must be filled before they are averaged.
            p = new Performance();
            
            eva_step0_checkSize();
            eva_step1_1_matching();
            eva_step1_2_timeError();


            eva_step2_1_ATSR_r_each();
            eva_step2_1_ATSR_r_all();

            eva_step3_Probability();

        }
        #endregion
        #region matching
        /// <summary>
        /// Create listK_gt_matched and listK_a_matched, according to nearest neighbor.
        /// </summary>
        private void eva_step1_1_matching() {
            listK_a_matched.Clear();
            listK_gt_matched.Clear();

            List<int[]> tupleList = new List<int[]>();

            for (int i = 0; i < listK_gt.Count(); i++) {
                int[] tuple = new int[] { listK_gt[i], 0, 0 };
                int minDist = 99999999;
                for (int j = 0; j < listK_a.Count(); j++) {

                    int dist = Math.Abs(listK_gt[i] - listK_a[j]);
                    // The early break relies on listK_a being ascending, since once the distance
                    // grows every later point is farther away. A tie does not break, so the later
                    // of two equally near points wins.
                    if (dist > minDist) break;
                    tuple[1] = listK_a[j];
                    tuple[2] = dist;
                    minDist = dist;

                }
                // With no found point there is nothing to match.
                if (listK_a.Count > 0) tupleList.Add(tuple);
            }

            // Collapses neighbouring tuples that chose the same found point, keeping the nearer
            // one; on equal distance the earlier one stays. Example: gt {10, 20, 50} and a {18,
            // 52} give (10,18,8), (20,18,2) and (50,52,2). The second replaces the first, so gt
            // {20, 50} pairs with a {18, 52}, giving Correct 2, Deleted 1 and Inserted 0.
            List<int[]> tupleBestList = new List<int[]>();
            foreach (var tuple in tupleList) {
                if (tupleBestList.Count == 0) {
                    tupleBestList.Add(tuple);
                    continue;
                }
                if (tuple[1] != tupleBestList.Last()[1]) {
                    tupleBestList.Add(tuple);
                    continue;
                }
                //now tuple[1] == tupleBestList.Last()[1]
                if (tuple[2] >= tupleBestList.Last()[2]) {
                    continue;
                }
                tupleBestList.Remove(tupleBestList.Last());
                tupleBestList.Add(tuple);
            }
            tupleList = tupleBestList;

            foreach (var tuple in tupleList) {
                listK_gt_matched.Add(tuple[0]);
                listK_a_matched.Add(tuple[1]);
            }
            p.Total = listK_gt.Count;
            p.Found = listK_a.Count;
            p.Deleted = listK_gt.Count - listK_gt_matched.Count;
            p.Inserted = listK_a.Count - listK_gt_matched.Count;
            p.Correct = listK_gt_matched.Count;


            // With fewer than two points on either side, every point counts as deleted or
            // inserted. Correct and the matched lists keep the values already set.
            if (p.Total < 2 || p.Found < 2) {
                p.Deleted = p.Total;
                p.Inserted = p.Found;
                return;
            }

            
        }
        
        #endregion

        #region create metric

        /// <summary>
        /// Create point offset and time error between keys
        /// </summary>
        private void eva_step1_2_timeError() {
            for (int i = 0; i < listK_gt_matched.Count(); i++) {
                // Sums the absolute offsets of matched pairs; the example above gives 2 + 2 = 4.
                p.sumError += Math.Abs(listK_gt_matched[i] - listK_a_matched[i]);
            }
        }

        private void eva_step0_checkSize() {
            // An empty input adds no frame; with both empty the span is 0..0. Example: gt
            // {10, 50}, a {20, 60} span 10..60, size 50.
            var frames = listK_gt.Concat(listK_a).DefaultIfEmpty();
            frame_first = frames.Min();
            frame_last = frames.Max();
            frame_size = frame_last - frame_first;
        }

        private void eva_step2_1_ATSR_r_each() {

            string format = "{0,-10} | {1,-10} | {2,10} | {3,10}";
            report_ATSR_r.Clear();
            report_ATSR_r.Add(String.Format(format, "GT", "A", "ATSR", "Concordance"));

            // Each row covers the interval between consecutive matched pairs, so n pairs give n -
            // 1 rows after the header.
            for (int i = 1; i < listK_gt_matched.Count; i++) {
                var keyGT = new int[] { listK_gt_matched[i - 1], listK_gt_matched[i] };
                var key = new int[] { listK_a_matched[i - 1], listK_a_matched[i] };

                float ATSR = eva_step2_1_1_calATSR(keyGT, key);
                float concordance = eva_step2_1_2_calConcordance(keyGT, key);

                p.list_ATSR.Add(ATSR);
                p.list_concordance.Add(concordance);

                string keyGTt = keyGT[0] + "-" + keyGT[1];
                string keyt = key[0] + "-" + key[1];
                string ATSRt = getTxt(Math.Round(ATSR, 2));
                string Conct = getTxt(Math.Round(concordance, 2));

                // When clamping changed a value, the unclamped one just stored in the static field
                // follows in parentheses.
                if (ATSR != realATSR) ATSRt += " (" + getTxt(Math.Round(realATSR, 2)) + ")";
                if (concordance != realConc) Conct += " (" + getTxt(Math.Round(realConc, 2)) + ")";

                report_ATSR_r.Add(String.Format(format, keyGTt, keyt, ATSRt, Conct));
            }


        }

        /// <summary>
        /// ATSR is 1 minus the summed offset of both interval ends divided by the ground-truth
        /// interval length. It is set to 1 at 0.9 or above and to 0 below 0. Example: gt {20, 50}
        /// and a {18, 52} give (2 + 2) / 30 = 0.1333, so ATSR is 0.8667. A zero-length ground-truth
        /// interval returns 0 and leaves realATSR unchanged.
        /// </summary>
        public static float eva_step2_1_1_calATSR(int[] keyGT, int[] key) {
            float d = keyGT[1] - keyGT[0];
            if (d == 0) return 0;
            float ATSE = (Math.Abs(keyGT[0] - key[0]) + Math.Abs(keyGT[1] - key[1])) / d;
            var ATSR = 1 - ATSE;
            realATSR = ATSR;
            if (ATSR >= 0.9) ATSR = 1;
            if (ATSR < 0) ATSR = 0;
            return ATSR;
        }
        /// <summary>
        /// Twice the overlap of the two intervals divided by the sum of their lengths. Only the top
        /// is snapped to 1 at 0.9, so disjoint intervals give a negative score. Example: {20, 50}
        /// and {18, 52} give 30 * 2 / 64 = 0.9375, which is returned as 1. A non-positive length
        /// sum returns 0.
        /// </summary>
        public static float eva_step2_1_2_calConcordance(int[] keyGT, int[] key) {
            Single score = 0;
            float d = keyGT[1] - keyGT[0] + key[1] - key[0];
            if (d > 0) {
                score = (Math.Min(keyGT[1], key[1]) - Math.Max(keyGT[0], key[0])) * 2f / (d);
                realConc = score;
                if (score >= 0.9) score = 1;


            }
            return score;
        }

        private void eva_step2_1_ATSR_r_all() {
            
            if (p.Total > 0) {
                // The example counts Total 3, Correct 2, Deleted 1 and Inserted 0 give accuracy
                // 2/3, error 1/3, recall 2/3, precision 1 and F 0.8.
                p.p_accuracy = (float)(p.Correct - p.Inserted) / p.Total;
                p.p_error = (float)(p.Deleted + p.Inserted) / (p.Total + p.Inserted);
            }
            // Without a correct match, recall, precision, F and both averages stay 0, which also
            // leaves perf and p_star at 0.
            if (p.Correct > 0) {
                p.p_recall = (float)p.Correct / (p.Correct + p.Deleted);
                p.p_precision = (float)p.Correct / (p.Correct + p.Inserted);
                p.p_F = 2 * (p.p_recall * p.p_precision) / (p.p_recall + p.p_precision);

                if (p.list_ATSR.Count > 0) p.p_ATSR = p.list_ATSR.Average();
                if (p.list_concordance.Count > 0) p.p_concordance = p.list_concordance.Average();

            }

            float upper = 0, down = 0;

            // Both final scores combine an average with F as 5xy / (4x + y), the F-beta form with
            // beta 2, which weights F more heavily. Example: ATSR 0.8667 and F 0.8 give 3.4667 /
            // 4.2667 = 0.8125.
            upper = 5 * p.p_ATSR * p.p_F;
            down = 4 * p.p_ATSR + p.p_F;
            if (down > 0) p.perf = upper / down;

            upper = 5 * p.p_concordance * p.p_F;
            down = 4 * p.p_concordance + p.p_F;
            if (down > 0) p.p_star = upper / down;

        }
        #endregion

        #region probability
        private void eva_step3_Probability() {
            int all = frame_size;
            int E = 0, D = 0, matched = 0;

            for (int i = 1; i < listK_gt_matched.Count; i++) {
                // Adds up the overlap of each ground-truth interval with its matched algorithm
                // interval.
                matched += Math.Min(listK_gt_matched[i], listK_a_matched[i]) - Math.Max(listK_gt_matched[i - 1], listK_a_matched[i - 1]);
            }
            // E and D are the parts of each side's span, taken from its first to its last list
            // element, that lie outside the summed overlap. Example: gt {10, 20, 50}, a {18, 52}
            // and frame size 42 give matched 30, E 10 and D 4. That yields probI 0.0952, probE
            // 0.3333, probD 0.2381 and probC 0.8333.
            E = listK_gt.LastOrDefault() - listK_gt.FirstOrDefault() - matched;
            D = listK_a.LastOrDefault() - listK_a.FirstOrDefault() - matched;

            if (all > 0) {
                p.p_probI = (float)D / all;
                p.p_probE = (float)(E + D) / all;
                p.p_probD = (float)E / all;
            }

            // With a zero frame size both probabilities stay 0, so probC is 1.
            p.p_probC = (float)(0.5 * (1 - p.p_probI) + 0.5 * (1 - p.p_probD));
        }

        #endregion

        #region UI

        public void printPerformance() {

            List<String> cacheStr = new List<string>();

            string form = "{0,-20} {1,-10}";

            string f_form = "{0,-20} {1,-5} {2,-10}";

            // The Deleted and Inserted rows use copies of the inputs passed with their matched
            // frames to TheTool.list_subtract.
            List<int> deleted = new List<int>();
            deleted.AddRange(listK_gt);
            TheTool.list_subtract(deleted, listK_gt_matched);
            List<int> inserted = new List<int>();
            inserted.AddRange(listK_a);
            TheTool.list_subtract(inserted, listK_a_matched);

            cacheStr.Add("Input ------------------------------------------------------------");
            cacheStr.Add(String.Format(f_form, "GT:", listK_gt.Count, "{" + TheTool.printText(listK_gt) + "}"));
            cacheStr.Add(String.Format(f_form, "Algo:", listK_a.Count, "{" + TheTool.printText(listK_a) + "}"));

            cacheStr.Add("");
            //atomics
            cacheStr.Add("Atomic -----------------------------------------------------------");
            cacheStr.Add(String.Format(f_form, "Total:", p.Total, "{" + TheTool.printText(listK_gt) + "}"));
            cacheStr.Add(String.Format(f_form, "Found:", p.Found, "{" + TheTool.printText(listK_a) + "}"));
            cacheStr.Add(String.Format(f_form, "Correct:", p.Correct, "{" + TheTool.printText(listK_gt_matched) + "} (GT)"));
            cacheStr.Add(String.Format(f_form, "", "", "{" + TheTool.printText(listK_a_matched) + "} (K)"));
            cacheStr.Add(String.Format(f_form, "Deleted:", p.Deleted, "{" + TheTool.printText(deleted) + "}"));
            cacheStr.Add(String.Format(f_form, "Inserted:", p.Inserted, "{" + TheTool.printText(inserted) + "}"));

            cacheStr.Add("");
            //primitives
            cacheStr.Add("Primitive --------------------------------------------------------");
            cacheStr.Add(String.Format(form, "Accuracy:", p.p_accuracy));
            cacheStr.Add(String.Format(form, "Error rate:", p.p_error));
            cacheStr.Add(String.Format(form, "Recall:", p.p_recall));
            cacheStr.Add(String.Format(form, "Precision:", p.p_precision));
            cacheStr.Add(String.Format(form, "F1:", p.p_F));
            // ATSE is printed as 1 minus the averaged, clamped ATSR.
            cacheStr.Add(String.Format(form, "ATSE:", 1-p.p_ATSR));
            cacheStr.Add(String.Format(form, "ATSR:", p.p_ATSR));
            cacheStr.Add(String.Format(form, "Error Prob.:", p.p_probE));
            cacheStr.Add(String.Format(form, "Insertion Prob.:", p.p_probI));
            cacheStr.Add(String.Format(form, "Deletion Prob.:", p.p_probD));

            cacheStr.Add("");
            //final
            cacheStr.Add("Final --------------------------------------------------------");
            cacheStr.Add(String.Format(form, "Correctness Prob.:", p.p_probC));
            cacheStr.Add(String.Format(form, "Concordance:", p.p_concordance));
            cacheStr.Add(String.Format(form, "Perf:", p.perf));
            cacheStr.Add(String.Format(form, "F1r:", p.p_star));

            cacheStr.Add("");
            cacheStr.Add("");
            cacheStr.Add("Details ------------------------------------------------------");
            cacheStr.AddRange(report_ATSR_r);

            // A failure writing report.txt reaches the caller; one opening it is swallowed. The
            // file is relative to the current directory.
            TheTool.exportCSV_orTXT("report.txt", cacheStr, false);
            try {
                System.Diagnostics.Process.Start("report.txt");
            } catch { }
        }

        #endregion

        /// <summary>
        /// Formats a value with four decimal places in the current culture, for the report's
        /// scores.
        /// </summary>
        public static String getTxt(Double d) {
            return d.ToString("0.0000");
        }
    }

    /// <summary>
    /// Holds one evaluation's counts and scores. Any field a step leaves unset keeps its 0 default.
    /// </summary>
    class Performance {
        public int Found = 0;
        public int Total = 0;
        public int Deleted = 0;
        public int Inserted = 0;
        public int Correct = 0;
        public int sumError = 0;

        public float p_accuracy, p_error;
        public float p_recall, p_precision, p_F;
        public float p_ATSR;
        public float p_concordance;
        public float perf;
        public float p_star;
        public float p_probE, p_probI, p_probD, p_probC;

        public List<Single> list_ATSR = new List<Single>();
        public List<Single> list_concordance = new List<Single>();
    }
}
