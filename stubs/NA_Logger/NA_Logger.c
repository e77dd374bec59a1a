/* Stand-in for the native NA_Logger library that the game's LordaTorLogger writes its log file through:
   WriteLogMessage appends the message to the named file and says whether it could. */
#include <stdio.h>

int WriteLogMessage(const char *filename, const char *msg)
{
	FILE *file = fopen(filename, "a");
	if (file == NULL)
	{
		return 0;
	}
	fputs(msg, file);
	return fclose(file) == 0;
}
