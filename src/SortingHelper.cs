/*
 * In-place ascending sorts that return the same array or list they are given. ShellSort runs
 * gapped insertion passes with gaps N/2, halving down to 1. The final gap-1 pass is a plain
 * insertion sort, so the result is fully sorted. The list overload orders FakePedestrian entries
 * by distanceToBus, nearest first.
 */
using System.Collections.Generic;

public static class SortingHelper
{
    public static float[] InsertionSort(float[] inputArray)
    {
        int i = 0;
        float key = 0;

        for (int j = 1; j < inputArray.Length; j++)
        {
            i = j;
            key = inputArray[j];
            // Shifts larger elements right until key's slot is found. Equal values keep their
            // order, so the sort is stable.
            while (i > 0 && inputArray[i - 1] > key)
            {
                inputArray[i] = inputArray[i - 1];
                i--;
            }
            inputArray[i] = key;
        }
        return inputArray;
    }

    public static float[] ShellSort(float[] inputArray)
    {
        int j, N = inputArray.Length;
        float key;

        // For N = 10 the gaps are 5, 2 and 1. For N below 2 the gap starts at 0 and nothing is
        // done.
        int h = N / 2;

        while (h > 0)
        {
            for (int i = 0; i < N; i++)
            {
                j = i;
                key = inputArray[i];

                while ((j >= h) && (inputArray[j - h] > key))
                {
                    inputArray[j] = inputArray[j - h];
                    j -= h;
                }
                inputArray[j] = key;
            }
            // Once halving would give 0, the gap-1 pass just run ends the loop.
            if (h / 2 == 0)
            {
                if (h == 1)
                {
                    h = 0;
                }
                else
                {
                    h = 1;
                }
            }
            else
            {
                h /= 2;
            }
        }
        return inputArray;
    }
    public static List<FakePedestrian> ShellSort(List<FakePedestrian> inputArray)
    {
        int j, N = inputArray.Count;
        FakePedestrian key;

        int h = N / 2;

        while (h > 0)
        {
            for (int i = 0; i < N; i++)
            {
                j = i;
                key = inputArray[i];

                while ((j >= h) && (inputArray[j - h].distanceToBus > key.distanceToBus))
                {
                    inputArray[j] = inputArray[j - h];
                    j -= h;
                }
                inputArray[j] = key;
            }
            if (h / 2 == 0)
            {
                if (h == 1)
                {
                    h = 0;
                }
                else
                {
                    h = 1;
                }
            }
            else
            {
                h /= 2;
            }
        }
        return inputArray;
    }
}
