/*
 * Two-state asset compression flag, with Uncompressed as zero and the default.
 */
using UnityEngine;

public enum AssetCompression {Uncompressed = 0, Compressed = 1}
