/*
 * Contract for a capture source whose Acquire takes named parameters and returns nothing. Results
 * come back through SuccessEvent as a typed capture, or through FailEvent as an object.
 */
using System;
using System.Collections.Generic;

namespace captura_imagenes
{
    public interface CapturaSource<T>
    {
        event SuccessDelegate<T> SuccessEvent;

        event FailDelegate FailEvent;

        bool IsAvailable();

        void Acquire(Dictionary<String, object> parameters);

        void Finalize();
    }

    public interface ImagenCapturada
    {
        System.Drawing.Bitmap GetImage();
        bool IsValid();
    }

    public delegate void SuccessDelegate<T>(T captura);

    public delegate void FailDelegate(object result);

}
