/*
 * Fixed-size pool that creates all its objects up front and hands them out in rotation.
 */
using System;

public class ObjectPool<T>
{
    private readonly int poolSize;
    private readonly T[] objects;

    private int lastIndex;

    public ObjectPool(int poolSize, Func<T> instantiate)
    {
        this.poolSize = poolSize;
        this.objects = new T[poolSize];
        
        for (int i = 0; i < poolSize; i++)
        {
            this.objects[i] = instantiate();
        }
    }
    
    public T GetOldestObject()
    {
        // Calls cycle through the array, so with poolSize 3 they return items 0, 1, 2, 0, reusing
        // the item handed out longest ago.
        return objects[lastIndex++ % poolSize];
    }
}
