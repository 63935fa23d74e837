/*
 * Wraps one Unity immediate-mode GL primitive batch in a disposable: construction calls GL.Begin,
 * and the first Dispose calls GL.End.
 */
using System;
using UnityEngine;

public class GLDraw : IDisposable
{
    private bool disposedValue;

    public GLDraw (int mode)
    {
        GL.Begin(mode);
    }

    protected virtual void Dispose(bool disposing)
    {
        if (!disposedValue)
        {
            if (disposing)
            {
                GL.End();
            }

            // Set even when disposing is false, so GL.End runs at most once per instance.
            disposedValue = true;
        }
    }

    public void Dispose()
    {
        Dispose(true);
    }
}
