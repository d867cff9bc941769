/*
 * Cannot be created from outside; GetRegDescript ignores its arguments and always returns true.
 */
using System;



namespace PGDRIVER2DLL
{
    public  class CommucationAddr
    {
        private CommucationAddr()
        {

        }
        private bool GetRegDescript(int iAddr, Type type, string Descript)
        {
            return true;
        }
    }



}
