/*
 * Logs in to the server, port, user and password given as arguments, prints the server's date,
 * then every row of every provider, ending with 1 and the error text when login fails.
 */
using System;
using KSoIntebBD;

// The desktop client's part. Arguments: server, port, user, password.
using var k = new KSoInteb();
k.Set_Appserver(args[0], args[1]);
if (k.ProgramLogin(new object[] { args[2], args[3] }, out _, out var error) != 0)
{
    Console.WriteLine(error);
    return 1;
}
Console.WriteLine("Fecha del servidor: " + k.BuscarFechaServidor());
foreach (var proveedor in ((string)k.AS_GetProviderNames()).Split(','))
{
    object parametros = DBNull.Value, duenio = null;
    // Count -1 asks for every row.
    var filas = (object[])k.AS_GetRecords(proveedor, -1, out var cuantos, 0, null, ref parametros, ref duenio);
    Console.WriteLine(proveedor + ": " + cuantos + " filas");
    foreach (object[] fila in filas)
    {
        Console.WriteLine("  " + string.Join(" | ", fila));
    }
}
return 0;
