all: bin/Viewer-B.exe

obj/SMath.Viewer.dll: stubs/SMath.Viewer.cs
	mkdir -p obj
	mcs -target:library -r:System.Windows.Forms -out:$@ $<

obj/temp.resources: src/Viewer-B/temp.resx obj/SMath.Viewer.dll
	resgen $< $@

bin/Viewer-B.exe: src/Viewer-B/Program.cs obj/SMath.Viewer.dll obj/temp.resources
	mkdir -p bin
	mcs -target:winexe -r:System.Windows.Forms -r:obj/SMath.Viewer.dll -resource:obj/temp.resources,temp.resources -out:$@ $<

bin/ViewerTests.exe: tests/ViewerTests.cs bin/Viewer-B.exe
	mcs -r:System.Windows.Forms -out:$@ $<

test: bin/ViewerTests.exe
	cd bin && xvfb-run -a mono ViewerTests.exe

run: bin/Viewer-B.exe
	mono bin/Viewer-B.exe

.PHONY: all test run
