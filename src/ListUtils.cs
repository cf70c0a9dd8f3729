/*
 * Extension helpers for lists and dictionaries: an in-place random shuffle and a weighted random
 * index pick, both drawing from UnityEngine.Random, plus a reverse iterator, removal of dictionary
 * entries by predicate, and grouping of consecutive runs.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;

public static class ListUtils
{
    public static void SwapShuffle<T> (this IList<T> list)
        where T : class
    {
        int count = list.Count;
        count--;
        int index = 0;
        while (index < count)   {
            // Keeps the element with chance 1/(elements left); otherwise it swaps with a later
            // one, giving a Fisher-Yates shuffle. With 3 items, index 0 moves with chance 2/3.
            if(UnityEngine.Random.Range( 0, count+1-index ) > 0)    {
                int swapIndex = UnityEngine.Random.Range(index + 1, count+1);
                T local = list[index];
                list[index] = list[swapIndex];
                list[swapIndex] = local;
            }
            index++;
        }
        return;
    }

    public static IEnumerable<T> GetReversed<T>(this IList<T> list)
        where T : class
    {
        int i = list.Count - 1;
        while (i >= 0) {
            yield return list[i];
            i--;
        }
    }
    
    
    public static int GetRandomIndexByWeight(this IList<int> weights)
    {
        //리스트가 비어있으면 -1 반환
        if(weights.Count == 0) {
            return -1;
        }
        else {
            //전체 weight 계산
            int total = 0;
            for(int i = 0; i < weights.Count; i++) {
                total += weights[i];
            }

            // rand falls in [0,total). With weights {1,3}, rand 0 returns 0 and rand 1 to 3 return
            // 1.
            int rand = UnityEngine.Random.Range(0, total);

            //리스트를 순회하면서 랜덤범위에 포함되는 값을 찾기
            total = 0;
            for(int j = 0; j < weights.Count; j++) {
                total += weights[j];
                if(rand < total) {
                    return j;
                }
            }
        }

        // Reached when no running sum exceeds rand, as when every weight is zero; then an index is
        // picked evenly.
        return UnityEngine.Random.Range(0, weights.Count);
    }
    
    public static void RemoveAll<K, V>(this IDictionary<K, V> dict,  Func<K, V, bool> match) {
        // Keys are copied to an array first, so removing entries does not disturb the enumeration.
        foreach(var key in dict.Keys.ToArray().Where(key => match(key, dict[key]))) {
            dict.Remove(key);
        }
    }
    
    public static List<List<T>> SequentialGroup<T> (this IEnumerable<T> list, Func<T, T, bool> match) {
        List<List<T>> groups = new List<List<T>>(1);
        groups.Add(new List<T>(1));
        foreach (T element in list)	{
            List<T> currentGroup = groups[groups.Count - 1];
            // Each element is compared with the first element of the current run. Under equality,
            // 1,1,2,1 gives [1,1],[2],[1].
            if((currentGroup.Count > 0) && !match(currentGroup[0], element))	{
                groups.Add(currentGroup = new List<T>(1));
            }
            currentGroup.Add(element);
        }
        // On empty input only the seed group exists, so an empty list is returned.
        if(groups[0].Count == 0) {
            groups.Clear();
        }
        return groups;
    }
    
}
