/*
 * Stand-in for the GC573 card's native library DeviceInfoGC573.dll, which is not on these
 * machines. The card is the file GC573.txt in the current directory: line 1 the firmware
 * version, line 2 "1" while the card is busy. No file: no card, and both calls return 0.
 */
#include <stdio.h>
#include <string.h>

#define LINE_SIZE 256

static int ReadCard(char *strVersion, char *strBusy)
{
    FILE *pFile = fopen("GC573.txt", "r");
    if (pFile == NULL)
        return 0;

    strVersion[0] = '\0';
    strBusy[0] = '\0';
    if (fgets(strVersion, LINE_SIZE, pFile) != NULL)
        fgets(strBusy, LINE_SIZE, pFile);
    fclose(pFile);

    strVersion[strcspn(strVersion, "\r\n")] = '\0';
    strBusy[strcspn(strBusy, "\r\n")] = '\0';
    return 1;
}

/* Copies at most 15 characters of the version, so that it fits a buffer of 16. */
int GetFWVersion(char *sVersion, int nDeviceType)
{
    char strVersion[LINE_SIZE], strBusy[LINE_SIZE];
    if (!ReadCard(strVersion, strBusy))
        return 0;

    strncpy(sVersion, strVersion, 15);
    sVersion[15] = '\0';
    return 1;
}

int IsDeviceRunning(int *pbIsRunning, int nDeviceType)
{
    char strVersion[LINE_SIZE], strBusy[LINE_SIZE];
    if (!ReadCard(strVersion, strBusy))
        return 0;

    *pbIsRunning = (strcmp(strBusy, "1") == 0);
    return 1;
}
