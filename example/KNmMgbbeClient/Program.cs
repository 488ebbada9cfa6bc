// Does the part of the Delphi MIDAS client: KNmMgbbeClient <host> <port> <user> <password>
using System;
using KNmMgbbeBD;

// Fails with IndexOutOfRangeException unless host, port, user and password are all given as
// arguments.
var servidor = new KNmMgbbe();
servidor.Set_Appserver(args[0], args[1]);
object datos;
string error;
// A result of 1 counts as a failed login: the server's error text is printed and the process exits
// with code 1.
if (servidor.ProgramLogin(new object[] { args[2], args[3] }, out datos, out error) == 1)
{
    Console.WriteLine(error);
    return 1;
}
Console.WriteLine("Login: " + string.Join(", ", (object[])datos));
Console.WriteLine("Fecha del servidor: " + servidor.BuscarFechaServidor());

int errores, registros;
object propietario = null;
object parametros = DBNull.Value;
servidor.AS_ApplyUpdates("Empleados", new object[] { 1, "Ana", 2500.5m }, 0, out errores, ref propietario);
// A Count of -1 asks for every row, and registros receives how many rows came back.
object filas = servidor.AS_GetRecords("Empleados", -1, out registros, 0, null, ref parametros, ref propietario);
// Each row must itself be an object[], or the cast in the loop throws InvalidCastException.
foreach (object[] fila in (object[])filas)
{
    Console.WriteLine("Fila: " + string.Join(", ", fila));
}
Console.WriteLine("RecsOut: " + registros);
servidor.Dispose();
return 0;
