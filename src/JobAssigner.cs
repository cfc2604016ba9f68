/*
 * Assigns agents to jobs at minimum total cost with the Hungarian (Munkres) algorithm. Compute
 * fills a cost matrix with numAgents rows and max(numAgents, numJobs) columns, padding missing job
 * columns with zero cost. Run then reduces rows, stars independent zeros and repeats the cover,
 * prime, augment and adjust steps until every row has a star. GetAssignments returns each row's
 * starred column. The matrices are public fields reused between calls; they grow when needed and
 * never shrink, and only the top-left nRows by nCols region is used.
 */
using System;

public class JobAssigner
{
    /// <summary>
    /// Returns the cost of giving the agent at the first index the job at the second; lower is
    /// better.
    /// </summary>
    public delegate int ComputeCost(int agent, int job);

    public int[,] cost;

    /// <summary>
    /// Per cell: 0 for none, Star for a zero chosen as an assignment, Prime for a candidate zero
    /// found while searching.
    /// </summary>
    public byte[,] mask;

    public byte[] rowCover;

    public byte[] colCover;

    /// <summary>
    /// Pairs of (row, column) forming the alternating prime and star sequence built by AugmentPath.
    /// </summary>
    public int[,] path;

    public int nRows, nCols;

    /// <summary>
    /// Static, so its value is shared by all instances.
    /// </summary>
    public static int pathLength = 0;

    const byte Star = 1;

    const byte Prime = 2;

    /// <summary>Computes the job assignments.</summary>
    /// <param name="numAgents">The number of agents.</param>
    /// <param name="numJobs">The number of jobs.</param>
    /// <param name="costFunction">Function to compute the cost of assigning a provided agent to a provided job.</param>
    /// <returns>The computed job indices for each agent.</returns>
    public int[] Compute(int numAgents, int numJobs, ComputeCost costFunction)
    {
        nRows = numAgents;
        // With more agents than jobs, dummy columns are added so each agent gets a column; an
        // agent matched to a column at or above numJobs gets no real job, for example 3 agents and
        // 2 jobs leave one agent on column 2.
        nCols = Math.Max(numAgents, numJobs);

        // Set up/resize matrices as needed.
        if (cost == null)
        {
            ResizeMatrices(nRows, nCols);
        }
        else if (nRows > cost.GetLength(0) || nCols > cost.GetLength(1))
        {
            // Each dimension keeps the larger of its old and new size, so an earlier larger size
            // is not lost.
            ResizeMatrices(Math.Max(nRows, cost.GetLength(0)), Math.Max(nCols, cost.GetLength(1)));
        }
        else
        {
            // Reused arrays only need their marks cleared; cost is fully rewritten below.
            ResetMaskAndCover();
        }

        // Compute cost involved with matching each agent to each job.
        for (int row = 0; row < numAgents; row++)
        {
            for (int col = 0; col < numJobs; col++)
            {
                cost[row, col] = costFunction(row, col);
            }
        }

        if (numAgents > numJobs)
        {
            for (int row = 0; row < nRows; row++)
            {
                for (int col = numJobs; col < nCols; col++)
                {
                    // Zero-cost dummy columns make leaving an agent jobless cost nothing.
                    cost[row, col] = 0;
                }
            }
        }

        // Core logic.
        Run();

        return GetAssignments();
    }

    private void Run()
    {
        // first proper step.
        SubtractRowMinimum();

        // star zeros that are uncovered by star rows and/or columns.
        StarZeros();

        // maximum number of assignments is the minimmum of columns and rows.
        int maxAssignments = Math.Min(nRows, nCols);

        // Done once the starred columns number min(rows, columns), one star per row. For cost
        // [[4,1],[2,3]], row reduction gives [[3,0],[0,1]], both zeros get starred, 2 columns are
        // covered, and the result is [1,0] for a total of 1+2=3.
        while (CoverStarColumns() < maxAssignments)
        {
            // No uncovered zero means no path can start yet, so the costs are adjusted to create
            // one and the search repeats.
            while (!FindPathStart())
            {
                AddAndSubtractMinimum();
            }
            // Flipping the path adds one star; covers and primes are then cleared so the next
            // round starts fresh from the stars.
            AugmentPath();
            ClearCover();
            ErasePrimes();
        }
    }

    void SubtractRowMinimum()
    {
        int min;

        for (int i = 0; i < nRows; i++)
        {
            // The minimum runs over every column, including padded zeros, so each row ends up with
            // at least one zero.
            min = cost[i, 0];
            for (int j = 1; j < nCols; j++)
            {
                if (cost[i, j] < min)
                    min = cost[i, j];
            }

            for (int j = 0; j < nCols; j++)
            {
                cost[i, j] -= min;
            }
        }
    }

    void StarZeros()
    {
        for (int row = 0; row < nRows; row++)
        {
            for (int col = 0; col < nCols; col++)
            {
                // A zero is starred only if no star is already in its row or column, which keeps
                // the stars independent.
                if (cost[row, col] == 0 && rowCover[row] == 0 && colCover[col] == 0)
                {
                    mask[row, col] = Star;
                    rowCover[row] = 1;
                    colCover[col] = 1;
                }
            }
        }

        // The covers served only to track starred rows and columns here; they are cleared so
        // CoverStarColumns can rebuild column covers from the mask.
        for (int i = 0; i < nRows; i++)
        {
            rowCover[i] = 0;
        }

        for (int j = 0; j < nCols; j++)
        {
            colCover[j] = 0;
        }
    }

    int CoverStarColumns()
    {
        int covered;

        for (int col = 0; col < nCols; col++)
        {
            for (int row = 0; row < nRows; row++)
            {
                if (mask[row, col] == Star)
                    colCover[col] = 1;
            }
        }

        covered = 0;
        for (int j = 0; j < nCols; j++)
        {
            // Each cover entry is 0 or 1, so the sum counts covered columns.
            covered += colCover[j];
        }
        return covered;
    }

    bool FindPathStart()
    {
        int row, col;

        while (FindNonCoveredZero(out row, out col))
        {
            // Every uncovered zero is primed; if its row already has a star, the row gets covered
            // and the star's column uncovered, exposing more zeros.
            mask[row, col] = Prime;

            int starCol = FindStarInRow(row);
            if (starCol > -1)
            {
                rowCover[row] = 1;
                colCover[starCol] = 0;
            }
            else
            {
                // A primed zero with no star in its row starts an augmenting path.
                path[0, 0] = row;
                path[0, 1] = col;

                return true;
            }
        }

        return false;
    }

    void AugmentPath()
    {
        pathLength = 1;

        while (true)
        {
            // Path entries alternate prime, star, prime: each prime's column is searched for a
            // star, and that star's row is searched for its prime, which exists because a row is
            // only covered after one of its zeros is primed.
            int row = FindStarInColumn(path[pathLength - 1, 1]);
            if (row > -1)  // starred zero in the column of the last prime
            {
                pathLength++;
                path[pathLength - 1, 0] = row;
                path[pathLength - 1, 1] = path[pathLength - 2, 1];

                int col = FindPrimeInRow(path[pathLength - 1, 0]);
                pathLength++;
                path[pathLength - 1, 0] = path[pathLength - 2, 0];
                path[pathLength - 1, 1] = col;
            }
            else
                break;
        }

        // Flipping the path unstars its stars and stars its primes, so the star count grows by one
        // while each row and column keeps at most one star.
        for (int i = 0; i < pathLength; i++)
        {
            if (mask[path[i, 0], path[i, 1]] == Star)
                mask[path[i, 0], path[i, 1]] = 0;
            else
                mask[path[i, 0], path[i, 1]] = Star;
        }
    }

    void AddAndSubtractMinimum()
    {
        // The smallest uncovered value is positive here, since FindPathStart found no uncovered
        // zero.
        int min = MinUncovered();

        for (int i = 0; i < nRows; i++)
        {
            for (int j = 0; j < nCols; j++)
            {
                // Adding to covered rows and subtracting from uncovered columns nets out to:
                // uncovered cells minus min, doubly covered cells plus min, singly covered cells
                // unchanged. Starred zeros keep their value and at least one new uncovered zero
                // appears.
                if (rowCover[i] == 1)
                    cost[i, j] += min;
                if (colCover[j] == 0)
                    cost[i, j] -= min;
            }
        }
    }

    void ResizeMatrices(int numRows, int numCols)
    {
        cost = new int[numRows, numCols];
        mask = new byte[numRows, numCols];
        rowCover = new byte[numRows];
        colCover = new byte[numCols];
        // The path gets one spare row beyond rows plus columns, which is more than the longest
        // alternating sequence needs.
        path = new int[numRows + numCols + 1, 2];
    }

    void ResetMaskAndCover()
    {
        for (int row = 0; row < nRows; row++)
        {
            rowCover[row] = 0;
            for (int col = 0; col < nCols; col++)
            {
                mask[row, col] = 0;
            }
        }
        for (int col = 0; col < nCols; col++)
        {
            colCover[col] = 0;
        }
    }

    int FindStarInRow(int row)
    {
        for (int col = 0; col < nCols; col++)
        {
            if (mask[row, col] == Star)
            {
                return col;
            }
        }
        return -1;
    }

    bool FindNonCoveredZero(out int row, out int col)
    {
        col = -1;

        // Scans row by row and returns the first uncovered zero; col holds a meaningful value only
        // when true is returned.
        for (row = 0; row < nRows; row++)
        {
            if (rowCover[row] == 0)
            {
                for (col = 0; col < nCols; col++)
                {
                    if (colCover[col] == 0 && cost[row, col] == 0)
                        return true;
                }
            }
        }

        return false;
    }

    int MinUncovered()
    {
        // Starts at int.MaxValue, so it stays there if no cell is uncovered.
        int min = int.MaxValue;

        for (int i = 0; i < nRows; i++)
        {
            if (rowCover[i] == 0)
            {
                for (int j = 0; j < nCols; j++)
                {
                    if (colCover[j] == 0)
                    {
                        if (cost[i, j] < min)
                            min = cost[i, j];
                    }
                }
            }
        }

        return min;
    }

    void ClearCover()
    {
        for (int i = 0; i < nRows; i++)
            rowCover[i] = 0;

        for (int j = 0; j < nCols; j++)
            colCover[j] = 0;
    }

    void ErasePrimes()
    {
        for (int i = 0; i < nRows; i++)
        {
            for (int j = 0; j < nCols; j++)
            {
                if (mask[i, j] == Prime)
                {
                    mask[i, j] = 0;
                }
            }
        }
    }

    int FindStarInColumn(int c)
    {
        for (int r = 0; r < nRows; r++)
        {
            if (mask[r, c] == Star)
                return r;
        }

        return -1;
    }

    int FindPrimeInRow(int r)
    {
        for (int c = 0; c < nCols; c++)
        {
            if (mask[r, c] == Prime)
                return c;
        }

        return -1;
    }

    int CountCoveredColumns()
    {
        int covered = 0;
        for (int c = 0; c < nCols; c++)
        {
            covered += colCover[c];
        }
        return covered;
    }

    int[] GetAssignments()
    {
        int[] rowAssignment = new int[nRows];

        for (int row = 0; row < nRows; row++)
        {
            // Each row has a star once Run ends, so each agent receives a column index.
            rowAssignment[row] = FindStarInRow(row);
        }

        return rowAssignment;
    }

    void ShowCostMatrix()
    {
        string buffer = String.Empty;
        for (int row = 0; row < nRows; row++)
        {
            buffer += "\n   ";
            for (int col = 0; col < nCols; col++)
            {
                buffer += Convert.ToString(cost[row, col]) + " ";
            }
        }
        UnityEngine.Debug.Log(buffer);
    }

    void ShowMaskMatrix()
    {
        // Debug output: the first line lists column covers, then each row shows its row cover
        // followed by its mask values.
        string buffer = "\n    ";
        for (int col = 0; col < nCols; col++)
        {
            buffer += " " + Convert.ToString(colCover[col]);
        }

        for (int row = 0; row < nRows; row++)
        {
            buffer += "\n  " + Convert.ToString(rowCover[row]) + "  ";
            for (int col = 0; col < nCols; col++)
            {
                buffer += Convert.ToString(mask[row, col]) + " ";
            }
        }

        UnityEngine.Debug.Log(buffer);
    }
}
