/*
 * Unit tests for the shared acquisition helpers: conversion of raw grey bytes to a 24-bit bitmap,
 * finger names by code, parameter lookup and checking, the Ok rule of MonodactilarResult, the
 * default MonodactilarScannerConfiguration and the images in Resources.
 */
using acquisition_commons;
using acquisition_commons.Properties;
using captura_imagenes.provider;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using Xunit;

public class AcquisitionCommonsTests
{
    [Fact]
    public void RawToBitmapRepiteCadaGrisEnFilasConRelleno()
    {
        // 257 pixels give 771 bytes of 24-bit data a row, which is not a multiple of 4, so bitmap
        // rows are padded to 772 bytes; a wrong stride would shift the second row's pixels.
        int width = 257;
        byte[] raw = new byte[width * 2];
        for (int i = 0; i < raw.Length; i++)
        {
            // The cast wraps i * 7 into 0 to 255, so neighbouring pixels get different greys; for
            // example, i = 40 gives 280 and so 24.
            raw[i] = (byte)(i * 7);
        }

        // The height of 3 is one row more than raw holds.
        Bitmap bitmap = AcquisitionHelpers.RawToBitmap(raw, width, 3);

        Assert.Equal(PixelFormat.Format24bppRgb, bitmap.PixelFormat);
        for (int y = 0; y < 2; y++)
        {
            for (int x = 0; x < width; x++)
            {
                byte gris = raw[y * width + x];
                Assert.Equal(Color.FromArgb(gris, gris, gris).ToArgb(), bitmap.GetPixel(x, y).ToArgb());
            }
        }
        // La tercera fila no está en raw: queda sin escribir y su contenido no está definido.
        Assert.Equal(3, bitmap.Height);
    }

    [Fact]
    public void NombreDelDedoYVacioFueraDeRango()
    {
        Assert.Equal("Meñique Izquierdo", CodigoDedo.Nombre(CodigoDedo.MENIQUE_IZQUIERDO));
        // Both the unknown code and 11 give an empty name.
        Assert.Equal("", CodigoDedo.Nombre(CodigoDedo.DESCONOCIDO));
        Assert.Equal("", CodigoDedo.Nombre(11));
    }

    [Fact]
    public void GetValueYCheckParams()
    {
        List<String> disponibles = new List<String> { "timeout" };
        Dictionary<String, object> parametros = new Dictionary<String, object> { { "timeout", 5 } };

        Assert.Equal(5, ParametersHelper.GetValue(parametros, disponibles, "timeout", 1));
        // The stored value is an int, so asking with a long default gets the default back rather
        // than 5.
        Assert.Equal(1L, ParametersHelper.GetValue(parametros, disponibles, "timeout", 1L));
        Assert.Equal(1, ParametersHelper.GetValue(null, disponibles, "timeout", 1));
        // A name missing from the available list throws, and Assert.Throws requires exactly
        // Exception, not a subclass.
        Assert.Throws<Exception>(() => ParametersHelper.GetValue(parametros, disponibles, "dedo", 1));

        // A null dictionary passes, while a key that is not in the available list makes
        // CheckParams throw.
        ParametersHelper.CheckParams(null, disponibles);
        parametros.Add("dedo", 2);
        Assert.Throws<Exception>(() => ParametersHelper.CheckParams(parametros, disponibles));
    }

    [Fact]
    public void SoloUnExitoConCapturaEsOk()
    {
        Assert.True(MonodactilarResult.Success(new HuellaCapturada()).Ok);
        // Success with a null capture is still not Ok.
        Assert.False(MonodactilarResult.Success(null).Ok);

        MonodactilarResult fallo = MonodactilarResult.Fail(MonodactilarResult.Error.Crear("sin lector"));
        Assert.False(fallo.Ok);
        Assert.Null(fallo.Captura);
    }

    [Fact]
    public void ConfiguracionPorDefectoYTimeoutMinimo()
    {
        MonodactilarScannerConfiguration configuracion = new MonodactilarScannerConfiguration();
        // The defaults give a valid timeout but neither a valid image size nor a valid form size.
        Assert.True(configuracion.IsValidTimeout);
        Assert.False(configuracion.IsValidImageSize);
        Assert.False(configuracion.IsValidFormSize);

        configuracion.Timeout = 9999;
        // 9999 lies outside the range that IsValidTimeout accepts.
        Assert.False(configuracion.IsValidTimeout);
    }

    [Fact]
    public void CadaImagenDeLosRecursosSeCarga()
    {
        Bitmap[] imagenes = { Resources.cancel, Resources.derecha, Resources.derecha_1, Resources.izquierda,
            Resources.izquierda_1, Resources.manos, Resources.ok, Resources.pause, Resources.pulgares,
            Resources.pulgares_1, Resources.update };
        Assert.All(imagenes, Assert.NotNull);
    }
}
